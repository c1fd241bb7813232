/*
 * Shows a modal Yes/No question that answers No by itself after a countdown. A static ShowBox call
 * creates the form, keeps it in a static field, presets the answer to No and blocks in ShowDialog.
 * Once the window handle exists, a one-second DispatcherTimer lowers the count shown in label2.
 * The Yes or No button, or the timeout, stops the timer and disposes the form, which ends
 * ShowDialog and returns the shared static answer. Because the instance and the answer are static,
 * a second box opened while one is showing replaces both.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using System.Drawing;

namespace Calvero.Model923.Diagnostics.Models
{
    public class TimeoutMessageBox : Form
    {
        private static TimeoutMessageBox newMessageBox;
        static MessageBoxResult response;
        DispatcherTimer msgTimer = new DispatcherTimer();

        /// <summary>
        /// Seconds left in the countdown; set to 10 when the handle is created.
        /// </summary>
        int disposeFormTimer;
        bool timeoutOccured;

        private System.ComponentModel.IContainer components;
        private Button btnYes;
        private Button btnNo;
        private Label label1;
        private Label label2;

        public TimeoutMessageBox()
        {
            InitializeComponent();
        }

        private void TimeoutMessageBox_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired to HandleCreated rather than Shown, so the count starts as soon as the window
        /// exists.
        /// </summary>
        private void TimeoutMessageBox_Shown(object sender, EventArgs e)
        {
            disposeFormTimer = 10;
            msgTimer.Interval = new TimeSpan(0, 0, 1);
            msgTimer.IsEnabled = true;
            msgTimer.Start();
            msgTimer.Tick += new EventHandler(msgTimer_Tick);
        }

        /// <summary>
        /// The first ten ticks show 9 down to 0 in label2; the eleventh takes the count to -1,
        /// records No and closes the form, so an unanswered box closes about eleven seconds after
        /// it appears.
        /// </summary>
        void msgTimer_Tick(object sender, EventArgs e)
        {
            disposeFormTimer--;
            if (disposeFormTimer >= 0)
            {
                this.Invoke(
                    new Action(() => { newMessageBox.label2.Text = disposeFormTimer.ToString(); }));
            }
            else
            {
                response = MessageBoxResult.No;
                timeoutOccured = true;
                msgTimer.Stop();
                msgTimer.IsEnabled = false;
                // Removing a new EventHandler works because delegates to the same method on the
                // same instance compare equal.
                msgTimer.Tick -= new EventHandler(msgTimer_Tick);
                this.BeginInvoke(new MethodInvoker(Dispose));
            }
        }

        public static MessageBoxResult ShowBox(string message)
        {
            newMessageBox = new TimeoutMessageBox();
            response = MessageBoxResult.No;     // closed without an answer: No, as when it times out
            newMessageBox.label1.Text = message;
            newMessageBox.label1.ForeColor = Color.FromArgb(161, 191, 34);
            newMessageBox.ShowDialog();
            return response;
        }
        public static MessageBoxResult ShowBox(string message, string caption)
        {
            newMessageBox = new TimeoutMessageBox();
            response = MessageBoxResult.No;     // closed without an answer: No, as when it times out
            newMessageBox.Text = caption;
            newMessageBox.label1.Text = message;
            newMessageBox.ShowDialog();
            return response;
        }

        /// <summary>
        /// The timer is stopped and unhooked first so no later tick can overwrite the answer after
        /// the form is gone.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            msgTimer.Stop();
            msgTimer.IsEnabled = false;
            msgTimer.Tick -= new EventHandler(msgTimer_Tick);
            response = MessageBoxResult.Yes;
            newMessageBox.Dispose();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            msgTimer.Stop();
            msgTimer.IsEnabled = false;
            msgTimer.Tick -= new EventHandler(msgTimer_Tick);
            response = MessageBoxResult.No;
            newMessageBox.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnYes = new Button();
            this.btnNo = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // btnYes
            // 
            this.btnYes.BackColor = Color.FromArgb(64, 64, 64);
            this.btnYes.Location = new System.Drawing.Point(100, 80);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(85, 25);
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = false;
            this.btnYes.Click += new EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.BackColor = Color.FromArgb(64, 64, 64);
            this.btnNo.Location = new System.Drawing.Point(200, 80);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(85, 25);
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = false;
            this.btnNo.Click += new EventHandler(this.btnNo_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.ForeColor = Color.FromArgb(161, 191, 34);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 101);
            this.label2.Name = "label2";
            this.label2.ForeColor = Color.FromArgb(161, 191, 34);
            this.label2.Size = new System.Drawing.Size(19, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "10";
            // 
            // TimeoutMessageBox
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(4, 21, 50);
            this.ClientSize = new System.Drawing.Size(394, 126);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "TimeoutMessageBox";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "TimeoutMessageBox";
            this.Load += new EventHandler(this.TimeoutMessageBox_Load);
            this.HandleCreated += new EventHandler(this.TimeoutMessageBox_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
