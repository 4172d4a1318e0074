/*
 * Defines an invisible form with zero client size, zero opacity, no border, no icon and no taskbar
 * entry, kept topmost, so it can exist as an owner window without being seen.
 */
using System.Drawing;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace LicenseManager
{
  public class MainForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.Container components = null;

    public MainForm()
    {
      // Windows フォーム デザイナでは必須です。
      this.InitializeComponent();
    }

    // 使用されているリソースに後処理を実行します。
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      // Owned components are released inside try, so base.Dispose still runs in finally if that
      // release throws.
      if (disposing)
      {
        try
        {
          if (components != null)
          {
            components.Dispose();
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
        return;
      }
      base.Dispose(disposing);
    }

    // デザイナ サポートに必要なメソッドです。
    // このメソッドの内容をコード エディタで変更しないでください。
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(0, 0);
      this.ControlBox = false;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "MainForm";
      this.Opacity = 0;
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.TopMost = true;
      this.ResumeLayout(false);
    }
  }
}
