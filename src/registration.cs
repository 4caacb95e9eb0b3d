/*
 * Runs the product registration dialog, which picks an online or an offline path each time the
 * form is activated, based on KeyValidator.isConnected(), and keeps the result in the shared
 * connected flag. When focus leaves the product code box, the code is validated and a registration
 * request ID is generated; offline, the request ID and key fields are then revealed. The online
 * path sends the request ID and serial number to registerURL through Register_Click. The offline
 * path checks the entered key and registers through ValidateRegistration_Click. Both paths set the
 * public success flag, which the caller can read after Done_Click closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Allies.Security;

namespace PAInquiry
{
	/// <summary>
    /// Summary description for registration.
    /// </summary>
    public class Registration : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used only by the online RegisterProduct call in Register_Click.
        /// </summary>
        public string registerURL = "http://www.vendor.example/LabPakSupport/productreg.php";
        /// <summary>
        /// Set by Register_OnLoad; ProductCode_Leave reads it to decide whether to reveal the
        /// offline request ID and key fields.
        /// </summary>
        private bool connected;
        private string prompt;
        /// <summary>
        /// Set to true when a RegisterProduct call in either click handler returns true; the caller
        /// reads it after the form closes.
        /// </summary>
        public bool success;
        /// <summary>
        /// These public fields are assigned by the caller; they feed the header, the messages, and
        /// the KeyValidator properties set before each registration call.
        /// </summary>
        public string registrationHeader;
        public string company;
        public string productName;

        public Registration()
        {
            InitializeComponent();
            KeyValidator.ProductName = productName;
        }

        /// <summary>
        /// Wired to Activated rather than Load, so every activation hides the feedback and offline
        /// fields again and reapplies the online/offline choice; btn_done is not touched here.
        /// </summary>
        private void Register_OnLoad(object sender, System.EventArgs e)
        {
            btn_Validate.Visible = false;   

            btn_RegisterByPhone.Visible = false;
            btn_Register.Visible = false;
            lbl_Feedback.Visible = false;
            lbl_Product.Visible = false;
            lbl_Header.Text = registrationHeader;

            lbl_RegistrationRequestID.Visible = false;
            tb_RegistrationRequestID.Visible = false;
            tb_RegistrationKey.Visible = false;
            lbl_RegistrationKey.Visible = false;

            // Connected: show the explanation text and the online button. Not connected: show
            // btn_Validate for the offline key path.
            if (KeyValidator.isConnected())
            {
                lbl_RegType.Text = company + " has detected an Internet connection and will attempt to Register your\nProduct ON LINE.  Please enter your Product Code then select 'Register Product'.";
                lbl_RegType.Visible = true;
                connected = true;
                btn_Register.Visible = true;
            }
            else
            {                                  
                prompt = company + " has detected you do not have an Internet connection currently available.  You will need to\ncontact Northwind support to register your product:\n";
                btn_Validate.Visible = true;
                connected = false;
            }
            tb_SerialNumber.Focus();
        }

        /// <summary>
        /// Uppercases the product code in place before validating it, so the box holds the same
        /// text that Register_Click later sends.
        /// </summary>
        private void ProductCode_Leave(object sender, System.EventArgs e)
        {
            tb_SerialNumber.Text = tb_SerialNumber.Text.ToUpper();
            if (!KeyValidator.ValidateSerialNumber(tb_SerialNumber.Text))
            {
                // On an invalid code, only a message box appears and the request ID box keeps its
                // previous text.
                System.Windows.Forms.MessageBox.Show(KeyValidator.ValidationError);
            }
            else
            {
                // The request ID is filled even when connected, where its box stays hidden,
                // because Register_Click sends it from that box.
                tb_RegistrationRequestID.Text = KeyValidator.CreateRegistrationRequest();
                if (!connected)
                {
                    lbl_RegistrationRequestID.Visible = true;
                    tb_RegistrationRequestID.Visible = true;
                    lbl_RegistrationKey.Visible = true;
                    tb_RegistrationKey.Visible = true;
                    btn_Validate.Visible = true;

                    tb_RegistrationKey.Focus();
                }
            }
        }

        /// <summary>
        /// Validates an uppercased copy and writes the uppercase text back only when the key is
        /// valid; an invalid key shows feedback and returns focus to the key box.
        /// </summary>
        private void RegistrationKey_Leave(object sender, System.EventArgs e)
        {
            if (!KeyValidator.ValidateRegistrationKey(tb_RegistrationKey.Text.ToUpper()))
            {
                lbl_Feedback.Text = "You entered an invalid Registration Key\nPlease try again";
                lbl_Feedback.Visible = true;
                tb_RegistrationKey.Focus();
            }
            else
            {
                tb_RegistrationKey.Text = tb_RegistrationKey.Text.ToUpper();
            }

        }

        private void Register_Click(object sender, System.EventArgs e)
        {
            // Hidden and shown around the text change so the wait message replaces any earlier
            // error.
            lbl_Feedback.Visible = false;
            lbl_Feedback.Text = "Please wait while we register your product";
            lbl_Feedback.Visible = true;

            // KeyValidator is static, so product and company are copied onto it right before each
            // registration call.
            KeyValidator.ProductName = productName;
            KeyValidator.CompanyName = company;
            if (!KeyValidator.RegisterProduct(tb_RegistrationRequestID.Text, tb_SerialNumber.Text, registerURL, "REGISTRATION_SECRET_PLACEHOLDER"))
            {
                lbl_Feedback.Text = KeyValidator.ValidationError;
                lbl_Feedback.Visible = true;
            }
            else
            {
                lbl_Feedback.Text = String.Format("Congratulations! Your product has been registered with {0}.", company);
                lbl_Feedback.Visible = true;
                // After success, only the return button remains for leaving the dialog.
                btn_done.Visible = true;
                btn_Register.Visible = false;
                btn_Validate.Visible = false;
                success = true;
            }
        }

        private void ValidateRegistration_Click(object sender, System.EventArgs e)
        {

            // The key is checked again here because the leave handler only runs when focus moves
            // off the key box.
            if (!KeyValidator.ValidateRegistrationKey(tb_RegistrationKey.Text.ToUpper())) 
			{
				lbl_Feedback.Text = "Your entered Registration Key is not valid\nPlease try again";
				lbl_Feedback.Visible = true;
			}
			else 
			{
                // success is set before the call and cleared on failure, so it ends up matching
                // the result; a failure sets no feedback text here.
                success = true;
                KeyValidator.ProductName = productName;
                KeyValidator.CompanyName = company;
				if (!KeyValidator.RegisterProduct(tb_RegistrationKey.Text.ToUpper(), tb_SerialNumber.Text, "REGISTRATION_SECRET_PLACEHOLDER")) 
				{
					success = false;
				}
				else
				{
					lbl_Feedback.Text = String.Format("Congratulations! Your product has been registered with {0}.", company);
					lbl_Feedback.Visible = true;
				}
			}

        }

        private void Done_Click(object sender, System.EventArgs e)
        {
            // Closing hands control back to the caller, which can then read success.
            Close();
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Registration));
            this.lbl_Header = new System.Windows.Forms.Label();
            this.tb_SerialNumber = new System.Windows.Forms.TextBox();
            this.btn_Register = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_RegistrationRequestID = new System.Windows.Forms.TextBox();
            this.lbl_RegistrationRequestID = new System.Windows.Forms.Label();
            this.tb_RegistrationKey = new System.Windows.Forms.TextBox();
            this.lbl_RegistrationKey = new System.Windows.Forms.Label();
            this.btn_RegisterByPhone = new System.Windows.Forms.Button();
            this.btn_Validate = new System.Windows.Forms.Button();
            this.lbl_Product = new System.Windows.Forms.Label();
            this.lbl_Feedback = new System.Windows.Forms.Label();
            this.lbl_RegType = new System.Windows.Forms.Label();
            this.btn_done = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbl_Header
            // 
            this.lbl_Header.AutoSize = true;
            this.lbl_Header.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Header.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Header.Location = new System.Drawing.Point(216, 34);
            this.lbl_Header.Name = "lbl_Header";
            this.lbl_Header.Size = new System.Drawing.Size(295, 17);
            this.lbl_Header.TabIndex = 0;
            this.lbl_Header.Text = "Welcome to Archive Export Registration";
            // 
            // tb_SerialNumber
            // 
            this.tb_SerialNumber.Location = new System.Drawing.Point(219, 212);
            this.tb_SerialNumber.Name = "tb_SerialNumber";
            this.tb_SerialNumber.Size = new System.Drawing.Size(380, 20);
            this.tb_SerialNumber.TabIndex = 1;
            this.tb_SerialNumber.Leave += new System.EventHandler(this.ProductCode_Leave);
            // 
            // btn_Register
            // 
            this.btn_Register.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Register.BackgroundImage")));
            this.btn_Register.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Register.Location = new System.Drawing.Point(576, 379);
            this.btn_Register.Name = "btn_Register";
            this.btn_Register.Size = new System.Drawing.Size(108, 23);
            this.btn_Register.TabIndex = 2;
            this.btn_Register.Text = "Register On Line";
            this.btn_Register.UseVisualStyleBackColor = true;
            this.btn_Register.Visible = false;
            this.btn_Register.Click += new System.EventHandler(this.Register_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.LightCyan;
            this.label2.Location = new System.Drawing.Point(25, 215);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(188, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Please Enter your Product Code";
            // 
            // tb_RegistrationRequestID
            // 
            this.tb_RegistrationRequestID.Location = new System.Drawing.Point(219, 274);
            this.tb_RegistrationRequestID.Name = "tb_RegistrationRequestID";
            this.tb_RegistrationRequestID.ReadOnly = true;
            this.tb_RegistrationRequestID.Size = new System.Drawing.Size(380, 20);
            this.tb_RegistrationRequestID.TabIndex = 4;
            // 
            // lbl_RegistrationRequestID
            // 
            this.lbl_RegistrationRequestID.AutoSize = true;
            this.lbl_RegistrationRequestID.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegistrationRequestID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_RegistrationRequestID.ForeColor = System.Drawing.Color.LightCyan;
            this.lbl_RegistrationRequestID.Location = new System.Drawing.Point(38, 277);
            this.lbl_RegistrationRequestID.Name = "lbl_RegistrationRequestID";
            this.lbl_RegistrationRequestID.Size = new System.Drawing.Size(173, 13);
            this.lbl_RegistrationRequestID.TabIndex = 5;
            this.lbl_RegistrationRequestID.Text = "Your Reqistration Request ID";
            // 
            // tb_RegistrationKey
            // 
            this.tb_RegistrationKey.Location = new System.Drawing.Point(219, 312);
            this.tb_RegistrationKey.Name = "tb_RegistrationKey";
            this.tb_RegistrationKey.Size = new System.Drawing.Size(380, 20);
            this.tb_RegistrationKey.TabIndex = 6;
            this.tb_RegistrationKey.Leave += new System.EventHandler(this.RegistrationKey_Leave);
            // 
            // lbl_RegistrationKey
            // 
            this.lbl_RegistrationKey.AutoSize = true;
            this.lbl_RegistrationKey.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegistrationKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_RegistrationKey.ForeColor = System.Drawing.Color.LightCyan;
            this.lbl_RegistrationKey.Location = new System.Drawing.Point(48, 315);
            this.lbl_RegistrationKey.Name = "lbl_RegistrationKey";
            this.lbl_RegistrationKey.Size = new System.Drawing.Size(162, 13);
            this.lbl_RegistrationKey.TabIndex = 7;
            this.lbl_RegistrationKey.Text = "Enter your Registration Key";
            // 
            // btn_RegisterByPhone
            // 
            this.btn_RegisterByPhone.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_RegisterByPhone.BackgroundImage")));
            this.btn_RegisterByPhone.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_RegisterByPhone.Location = new System.Drawing.Point(34, 379);
            this.btn_RegisterByPhone.Name = "btn_RegisterByPhone";
            this.btn_RegisterByPhone.Size = new System.Drawing.Size(123, 23);
            this.btn_RegisterByPhone.TabIndex = 8;
            this.btn_RegisterByPhone.Text = "Register by Phone";
            this.btn_RegisterByPhone.UseVisualStyleBackColor = true;
            // 
            // btn_Validate
            // 
            this.btn_Validate.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Validate.BackgroundImage")));
            this.btn_Validate.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Validate.Location = new System.Drawing.Point(317, 379);
            this.btn_Validate.Name = "btn_Validate";
            this.btn_Validate.Size = new System.Drawing.Size(135, 23);
            this.btn_Validate.TabIndex = 9;
            this.btn_Validate.Text = "Register Product";
            this.btn_Validate.UseVisualStyleBackColor = true;
            this.btn_Validate.Click += new System.EventHandler(this.ValidateRegistration_Click);
            // 
            // lbl_Product
            // 
            this.lbl_Product.AutoSize = true;
            this.lbl_Product.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Product.ForeColor = System.Drawing.Color.LightCyan;
            this.lbl_Product.Location = new System.Drawing.Point(620, 215);
            this.lbl_Product.Name = "lbl_Product";
            this.lbl_Product.Size = new System.Drawing.Size(35, 13);
            this.lbl_Product.TabIndex = 10;
            this.lbl_Product.Text = "label3";
            this.lbl_Product.Visible = false;
            // 
            // lbl_Feedback
            // 
            this.lbl_Feedback.AutoSize = true;
            this.lbl_Feedback.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Feedback.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Feedback.ForeColor = System.Drawing.Color.Red;
            this.lbl_Feedback.Location = new System.Drawing.Point(216, 244);
            this.lbl_Feedback.Name = "lbl_Feedback";
            this.lbl_Feedback.Size = new System.Drawing.Size(47, 15);
            this.lbl_Feedback.TabIndex = 11;
            this.lbl_Feedback.Text = "label3";
            this.lbl_Feedback.Visible = false;
            // 
            // lbl_RegType
            // 
            this.lbl_RegType.AutoSize = true;
            this.lbl_RegType.BackColor = System.Drawing.Color.Transparent;
            this.lbl_RegType.Location = new System.Drawing.Point(36, 82);
            this.lbl_RegType.Name = "lbl_RegType";
            this.lbl_RegType.Size = new System.Drawing.Size(35, 13);
            this.lbl_RegType.TabIndex = 12;
            this.lbl_RegType.Text = "label3";
            this.lbl_RegType.Visible = false;
            // 
            // btn_done
            // 
            this.btn_done.BackgroundImage = global::PAInquiry.Properties.Resources.Background;
            this.btn_done.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_done.Location = new System.Drawing.Point(576, 23);
            this.btn_done.Name = "btn_done";
            this.btn_done.Size = new System.Drawing.Size(94, 44);
            this.btn_done.TabIndex = 13;
            this.btn_done.Text = "Return to Application";
            this.btn_done.UseVisualStyleBackColor = true;
            this.btn_done.Visible = false;
            this.btn_done.Click += new System.EventHandler(this.Done_Click);
            // 
            // Registration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::PAInquiry.Properties.Resources.Background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(726, 430);
            this.Controls.Add(this.btn_done);
            this.Controls.Add(this.lbl_RegType);
            this.Controls.Add(this.lbl_Feedback);
            this.Controls.Add(this.lbl_Product);
            this.Controls.Add(this.btn_Validate);
            this.Controls.Add(this.btn_RegisterByPhone);
            this.Controls.Add(this.lbl_RegistrationKey);
            this.Controls.Add(this.tb_RegistrationKey);
            this.Controls.Add(this.lbl_RegistrationRequestID);
            this.Controls.Add(this.tb_RegistrationRequestID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btn_Register);
            this.Controls.Add(this.tb_SerialNumber);
            this.Controls.Add(this.lbl_Header);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Registration";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Product Registration";
            this.Activated += new System.EventHandler(this.Register_OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label lbl_Header;
        private System.Windows.Forms.TextBox tb_SerialNumber;
        private System.Windows.Forms.Button btn_Register;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_RegistrationRequestID;
        private System.Windows.Forms.Label lbl_RegistrationRequestID;
        private System.Windows.Forms.TextBox tb_RegistrationKey;
        private System.Windows.Forms.Label lbl_RegistrationKey;
        private System.Windows.Forms.Button btn_RegisterByPhone;
        private System.Windows.Forms.Button btn_Validate;
        private System.Windows.Forms.Label lbl_Product;
        private System.Windows.Forms.Label lbl_Feedback;
        private System.Windows.Forms.Label lbl_RegType;
        private System.Windows.Forms.Button btn_done;
        private System.ComponentModel.IContainer components;       

    }
}
