using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;
using Welralin.AUtils;
using Welralin.ATapiLib;

namespace Welralin.ADialer {
    public partial class Popup : Welralin.AUtils.TaskbarNotifier {
        private Label lblCallState;
        private System.Timers.Timer timerIdle;
        private Welralin.AUtils.ImageButton btn1;
        private Welralin.AUtils.DialKit dialKit;
        private PictureBox partnerInfoFrame;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Popup));
            this.btn1 = new Welralin.AUtils.ImageButton();
            this.lblCallState = new System.Windows.Forms.Label();
            this.timerIdle = new System.Timers.Timer();
            this.dialKit = new Welralin.AUtils.DialKit();
            this.partnerInfoFrame = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.timerIdle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.partnerInfoFrame)).BeginInit();
            this.SuspendLayout();
            // 
            // btn1
            // 
            this.btn1.Caption = "Answer";
            this.btn1.DisabledTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(146)))), ((int)(((byte)(219)))), ((int)(((byte)(249)))));
            this.btn1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn1.ImagePushed = ((System.Drawing.Image)(resources.GetObject("btn1.ImagePushed")));
            this.btn1.ImageReleased = ((System.Drawing.Image)(resources.GetObject("btn1.ImageReleased")));
            this.btn1.Location = new System.Drawing.Point(24, 116);
            this.btn1.Name = "btn1";
            this.btn1.Size = new System.Drawing.Size(102, 27);
            this.btn1.TabIndex = 1;
            this.btn1.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btn1.TransparencyColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.btn1.Clicked += new System.EventHandler(this.btn1_Click);
            // 
            // lblCallState
            // 
            this.lblCallState.BackColor = System.Drawing.Color.Transparent;
            this.lblCallState.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCallState.Location = new System.Drawing.Point(15, 101);
            this.lblCallState.Name = "lblCallState";
            this.lblCallState.Size = new System.Drawing.Size(120, 12);
            this.lblCallState.TabIndex = 0;
            this.lblCallState.Text = "call state";
            this.lblCallState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerIdle
            // 
            this.timerIdle.AutoReset = false;
            this.timerIdle.SynchronizingObject = this;
            this.timerIdle.Elapsed +=new System.Timers.ElapsedEventHandler(this.timerIdle_Elapsed);
            // 
            // dialKit
            // 
            this.dialKit.BackgroundImage = global::ADialer.Properties.Resources.dialKit_BackgroundImage;
            this.dialKit.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dialKit.Location = new System.Drawing.Point(5, 56);
            this.dialKit.Name = "dialKit";
            this.dialKit.Number = "+00 (00) 000 00 00";
            this.dialKit.NumberBoxLocation = new System.Drawing.Point(8, 8);
            this.dialKit.NumberBoxSize = new System.Drawing.Size(95, 13);
            this.dialKit.RedialLocation = new System.Drawing.Point(111, 2);
            this.dialKit.RedialPushedImage = ((System.Drawing.Image)(resources.GetObject("dialKit.RedialPushedImage")));
            this.dialKit.RedialReleasedImage = ((System.Drawing.Image)(resources.GetObject("dialKit.RedialReleasedImage")));
            this.dialKit.RedialState = false;
            this.dialKit.Size = new System.Drawing.Size(140, 31);
            this.dialKit.TabIndex = 2;
            this.dialKit.NumberChanged += new System.EventHandler(this.dialKit_NumberChanged);
            this.dialKit.NumberKeyPressed += new System.Windows.Forms.KeyPressEventHandler(this.dialKit_NumberKeyPressed);
            this.dialKit.RedialClicked += new System.EventHandler(this.dialKit_RedialClick);
            //
            // partnerInfoFrame
            //
            this.partnerInfoFrame.BackColor = System.Drawing.Color.Transparent;
            this.partnerInfoFrame.Image = global::ADialer.Properties.Resources.partnerInfoFrame_Image;
            this.partnerInfoFrame.Location = new System.Drawing.Point(5, 34);
            this.partnerInfoFrame.Name = "partnerInfoFrame";
            this.partnerInfoFrame.Size = new System.Drawing.Size(140, 62);
            this.partnerInfoFrame.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.partnerInfoFrame.TabIndex = 3;
            this.partnerInfoFrame.TabStop = false;
            this.partnerInfoFrame.Click += new System.EventHandler(this.partnerInfoFrame_Click);
            this.partnerInfoFrame.MouseDown += new System.Windows.Forms.MouseEventHandler(this.partnerInfoFrame_MouseDown);
            this.partnerInfoFrame.MouseEnter += new System.EventHandler(this.partnerInfoFrame_MouseEnter);
            this.partnerInfoFrame.MouseLeave += new System.EventHandler(this.partnerInfoFrame_MouseLeave);
            this.partnerInfoFrame.MouseMove += new System.Windows.Forms.MouseEventHandler(this.partnerInfoFrame_MouseMove);
            this.partnerInfoFrame.MouseUp += new System.Windows.Forms.MouseEventHandler(this.partnerInfoFrame_MouseUp);
            // 
            // Popup
            //     
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImg = ((System.Drawing.Bitmap)(resources.GetObject("$this.BackgroundImg")));
            this.ClientSize = new System.Drawing.Size(150, 150);
            this.CloseBtnLocation = new System.Drawing.Point(133, 4);
            this.CloseImg = ((System.Drawing.Bitmap)(resources.GetObject("$this.CloseImg")));
            this.ContentClickable = false;
            this.ContentRect = new System.Drawing.Rectangle(5, 34, 140, 62);
            this.ContentText = "";
            this.Controls.Add(this.partnerInfoFrame);
            this.Controls.Add(this.dialKit);
            this.Controls.Add(this.lblCallState);
            this.Controls.Add(this.btn1);
            this.EnableSelectionRectangle = false;
            this.HoverContentColor = System.Drawing.SystemColors.HotTrack;
            this.HoverContentFont = new System.Drawing.Font("Arial", 8.25F, ((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline)), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HoverTitleFont = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "Popup";
            this.NormalContentFont = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NormalTitleColor = System.Drawing.SystemColors.WindowText;
            this.NormalTitleFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ReShowOnMouseOver = true;
            this.TitleRect = new System.Drawing.Rectangle(10, 9, 130, 23);
            this.TitleText = "Incoming call";
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.ContentClick += new System.EventHandler(this.Popup_ContentClick);
            ((System.ComponentModel.ISupportInitialize)(this.timerIdle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.partnerInfoFrame)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
