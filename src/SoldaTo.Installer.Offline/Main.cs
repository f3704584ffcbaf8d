/*
 * Drives an installer window that takes the user from a read-only license agreement, through a
 * two-step installation, to a final status screen. Three panels share one spot on the form and
 * only one is in view at a time, while the Install/Continue and Cancel/Exit button pairs each
 * share one slot. Each handler builds its own BLL.Installer with the silent flag and runs
 * InstallStep1; only when that step finishes without a pending reboot does it go on to
 * InstallStep2, and each outcome is written into the progress label. In silent mode SilentInstall
 * starts this chain directly, and every ending path then closes the form without the usual cancel
 * prompt.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using SoldaTo.Installer.Offline.BLL;

namespace SoldaTo.Installer.Offline
{
    /// <summary>
    /// A fixed-size dialog (FixedSingle border, no maximize box). The constructor must finish
    /// before SilentInstall or any handler runs, because it sets the title, the panel layout and
    /// the Install gate.
    /// </summary>
    public class Main : Form
    {
        // Controls
        private Button Install;
        /// <summary>
        /// Its designer text holds a "{version}" placeholder that the constructor replaces with the
        /// installer's version details.
        /// </summary>
        private Label WelcomeLabel;
        private PictureBox Logo;
        private Button Cancel;
        /// <summary>
        /// Sits at the same location as Cancel, so it appears in that slot once ShowExitButton
        /// hides Cancel.
        /// </summary>
        private Button Exit;
        /// <summary>
        /// Sits at the same location as Install and is hidden by the constructor; only
        /// ShowPanelMessage makes it visible, and clicking it resumes at the second install step.
        /// </summary>
        private Button Continue;
        /// <summary>
        /// Holds progressBar, progressLabel and noteLabel, which together carry all install status
        /// and result text.
        /// </summary>
        private Panel panelProgress;
        private Label progressLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private Panel panelLicenseAgreement;
        private Label LicenseAgreementLabel;
        private CheckBox LicenseAgreementCheckBox;
        private TextBox LicenseAgreementTextBox;
        private Panel panelMessage;
        private Label labelMessage;
        /// <summary>
        /// Its MaximumSize caps the width at 580 and the height at 40, so the AutoSize label wraps
        /// long notes instead of growing past the panel.
        /// </summary>
        private Label noteLabel;
        /// <summary>
        /// Set by the caller and read only when an error message is formatted; a null value formats
        /// as an empty string inside the parentheses.
        /// </summary>
        public string LogPath { get; set; }
        /// <summary>
        /// Set only by Exit_Click. While it is false, every close, whether from the Cancel button
        /// or the title-bar close, goes through the confirmation prompt in Main_FormClosing.
        /// </summary>
        bool allowExitWithoutConfirmation = false;
        /// <summary>
        /// Copied from the constructor argument and passed to every Installer built later. When it
        /// is true, each outcome ends by calling Exit_Click, so the form closes without waiting for
        /// the user.
        /// </summary>
        bool isSilent = false;

        /// <summary>
        /// Container released in Dispose, and only when it is non-null.
        /// </summary>
        private IContainer components = null;

        public Main(bool IsSilent)
        {
            // Must run first because every control field used below is created inside
            // InitializeComponent.
            InitializeComponent();
            panelProgress.Hide();
            panelLicenseAgreement.Show();
            // Needed because panelMessage starts visible and was added to Controls before this
            // panel, which puts it higher in the z-order. Once both panels are moved to the same
            // point, it would otherwise cover the license text.
            panelLicenseAgreement.BringToFront();

            isSilent = IsSilent;

            // This Installer is used only to read version text; it receives the constructor
            // argument directly, since the isSilent field is set on the next line.
            BLL.Installer installer = new BLL.Installer(IsSilent);
            string versionDetails = installer.GetVersionDetails();

            this.Text = string.Format("SoldaTo Agent for Windows {0}", versionDetails);

            // Replace swaps only the literal "{version}" token from the designer text; if that
            // token were missing, the label would stay unchanged.
            WelcomeLabel.Text = WelcomeLabel.Text.Replace("{version}", versionDetails);

            SetLicenseAgreementText();

            // Install stays disabled until the license checkbox is ticked. SilentInstall does not
            // depend on this flag because it calls the handler directly.
            Install.Enabled = false;
            Continue.Visible = false;

            // All three panels are moved to this one point, overriding their designer positions
            // (23,113), (112,74) and (29,60). They overlay each other, and Hide/Show plus
            // BringToFront decide which one is seen.
            Point locationPanels = new Point(23, 93);

            panelLicenseAgreement.Location = locationPanels;
            panelProgress.Location = locationPanels;
            panelMessage.Location = locationPanels;
        }

        /// <summary>
        /// Calls Install_Click directly, so neither the license checkbox nor Install.Enabled is
        /// consulted. Call it on a constructed form with IsSilent true, so that every outcome
        /// closes the form on its own.
        /// </summary>
        public void SilentInstall()
        {
            Install_Click(Install, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the agreement into the license text box and makes it scrollable and read-only.
        /// </summary>
        void SetLicenseAgreementText()
        {
            // Verbatim string literal, so its line breaks reach the multiline text box unchanged
            // and the text appears as written.
            string licenseAgreementText = @"DALRADEX LLC SOLDATO SUBSCRIPTION AGREEMENT
 
THE SERVICES ARE PROVIDED ONLY ON THE CONDITION THAT THE SUBSCRIBER AGREES TO THE TERMS AND CONDITIONS IN THIS SUBSCRIPTION AGREEMENT (“AGREEMENT”) BETWEEN SUBSCRIBER AND DALRADEX. BY ACCEPTING THIS AGREEMENT OR BY USING THE SERVICES, SUBSCRIBER ACKNOWLEDGES IT HAS READ, UNDERSTANDS, AND AGREES TO BE BOUND BY THIS AGREEMENT.

1. Definitions.

“Order” means a purchase commitment mutually agreed upon between (1) Dalradex and Subscriber, or (2) a Dalradex authorized reseller and Subscriber.

“Permitted Capacity” means the Permitted Number of users for SoldaTo web file access

“Portal” means a web-based facility that is used by Subscriber to configure and manage the Services.

“Services” means SoldaTo File Web Access & Relay.

“Software” means Dalradex’s proprietary software applications.

“Software Upgrades” means certain modifications or revisions to the Software or services.

“Subscriber” means the individual, company, jointly owned subsidiaries and their parent company, or other legal entity that has placed an Order and registered its details on the Dalradex Portal at: https://admin.vendorportal.example/registration/index.mhtm.

“Subscription” means a non-exclusive, nontransferable right to use SoldaTo File Web Access and WebDAV server relay in accordance with this Agreement and the Order.

“Subscription Fees” means the agreed upon fees in an Order.

“Subscription Term” means the agreed upon time period in an Order.

“Virus” or “Malware” means computer software or program code that is designed to damage or reduce the performance or security of a computer program or data.

“Dalradex” means Dalradex, LLC., a California corporation with its principal place of business at 123 Sample Street, Suite 100, Exampleville, CA 00000, USA.
Dalradex SoldaTo Definitions

“Average Bandwidth Per Seat” means the total bandwidth used in the performance of SoldaTo hosting divided by the number of Seats.

“Permitted Number of Seats” means the number of Seats displayed as “Users” within the Subscription area of the Portal for SoldaTo.

“SoldaTo” means the Dalradex file cloud hosting transfer service including Software, Relays, Networks and Software together with applicable documentation and media.

“Seat” means each user that is authorized to access or use the Service, directly or indirectly.

“Web Content” means any data and requests for data processed by SoldaTo including but not restricted to that accessed using the Internet protocols HTTPS and SSH.

2. Subscription and Grant of Right to Use. Subject to the terms and conditions of this Agreement, Dalradex will provide Subscriber the Subscription at the Permitted Capacity set forth in the Order for the Subscription Term. Subscriber may use SoldaTo solely for Subscriber’s own internal business operations (not for the benefit of any other person or entity) during the Subscription Term, provided Subscriber has paid and continues to pay the Subscription Fees. Dalradex may terminate provision of the Service at the end of a Subscription Term unless Subscriber continues to pay Subscription Fees for the Service. Subscription Fees are nonrefundable. Dalradex may audit its systems to confirm Subscriber’s authorized use of the Services. Subscriber may not rent, lease or timeshare the Services or provide subscription services for the Services or permit others to do so. Subject to the terms of this Agreement, Subscriber may allow its agents and independent contractors to use the Services solely for the benefit of Subscriber; provided, however, Subscriber remains responsible for any breach of this Agreement. Any other use of the Services by any other entity is forbidden and a violation of this Agreement.

3. Provision of Services.

3.1 Dalradex will use commercially reasonable efforts to provide the Services for the Subscription Term.

Dalradex makes no service level commitments for SoldaTo hosting that is determined by Dalradex to be excessive or made available as an open file transfer site or that does not meet our minimum security requirements; (1) require a minimum password length of 8 characters for all domain users and (2) meet’s Microsoft’s definition of complexity as defined in default domain policy, may be throttled or shut down by Dalradex without notice.

3.2 If Dalradex determines that the security or proper function of the Services would be compromised due to, hacking, denial of service attacks or other activities originating from or directed at Subscriber’s network, Dalradex may immediately suspend the Services until the problem is resolved. Dalradex will promptly notify and work with Subscriber to resolve the issues.

3.3 If the Services are suspended or terminated, Dalradex will reverse all configuration changes made during Service enrollment. It is Subscriber’s responsibility to make the server configuration changes necessary to remove SoldaTo software from all servers and client devices.

3.4 Dalradex may modify, enhance, replace, or make additions to the Services. Dalradex may use Tunneling, Relay, reverse proxy’s, SSH, SSL, and other information passing through the Services for the purposes of developing, analyzing, maintaining, reporting on, and enhancing the Dalradex Services and products.

3.5 Prior to enrollment in SoldaTo and at any time during the Subscription Term, Dalradex may test whether Subscriber’s SoldaTo system is acting as an Open file share site. If Dalradex finds the system to be acting as an Open Relay, Dalradex will inform Subscriber and may suspend the Service until the problem is resolved.

3.6 If Subscriber is using the Services to distribute Spam or Malware, Dalradex may suspend the Services until the problem is resolved.

3.7 If in any one (1) calendar month the number of connections is greater than thirty thousand (30,000), Dalradex may terminate Subscriber’s Subscription immediately.

3.8 If in any one (1) calendar month the Average Bandwidth Per Seat is greater than 1.00Mbps, Dalradex may terminate Subscriber’s Subscription immediately.

4.Subscriber Obligations.

4.1 Subscriber will (a) comply with all applicable laws, statutes, regulations and ordinances, (b) only use the Services for legitimate business purposes which may include sending and receiving business and personal email or Web Content by its employees, and (c) not use the Services to transmit Spam, Malware, or excessive file sharing.

4.2 Subscriber must (a) have the authority, rights, or permissions to use all servers registered to the Services, (b) obtain any necessary consents from its management.

4.3 Subscriber will defend, indemnify and hold Dalradex harmless against any loss, damage or costs (including reasonable attorneys’ fees) incurred in connection with any claims, demands, suits, or proceedings (“Claims”) made or brought against Dalradex by a third party alleging or related to Subscriber’s (i) violation of its obligations in this Section 4; (ii) infringement of intellectual property rights; (iii) civil or criminal offenses; (iv) transmission or posting of obscene, indecent, or pornographic materials; (v) transmission or posting of any material which is slanderous, defamatory, offensive, abusive, or menacing or which causes annoyance or needless anxiety to any other person; or (vi) transmission of information through the Service.

5. Intellectual Property Rights. The Services and all related intellectual property rights are the exclusive property of Dalradex or its licensors. All right, title and interest in and to the Services, any modifications, translations, or derivatives thereof, even if unauthorized, and all applicable rights in patents, copyrights, trade secrets, trademarks and all intellectual property rights in the Services remain exclusively with Dalradex or its licensors. The Services are valuable, proprietary, and unique, and Subscriber agrees to be bound by and observe the proprietary nature of the Services. The Services contain material that is protected by patent, copyright and trade secret law, and by international treaty provisions. Subscriber may not remove any proprietary notice of Dalradex or any third party. The Services include software products licensed from third parties. Such third parties have no obligations or liability to Subscriber under this Agreement but are third party beneficiaries of this Agreement. All rights not granted to Subscriber in this Agreement are reserved to Dalradex. No ownership of the Services passes to Subscriber. Dalradex may make changes to the Services at any time without notice. Except as otherwise expressly provided, Dalradex grants no express or implied right under Dalradex patents, copyrights, trademarks, or other intellectual property rights.

6. Protection and Restrictions.

6.1 Each party (the “Disclosing Party”) may disclose to the other (the “Receiving Party”) certain confidential technical and business information which the Disclosing Party desires the Receiving Party to treat as confidential. “Confidential Information” means any information disclosed by either party to the other party, either directly or indirectly, in writing, orally, electronically or by inspection of tangible objects (including without limitation documents, prototypes, equipment, technical data, trade secrets and know-how, product plans, Services, services, suppliers, customer lists and customer information, prices and costs, markets, software, databases, developments, inventions, processes, formulas, technology, employee information, designs, drawings, engineering, hardware configuration information, marketing, licenses, finances, budgets and other business information), which is designated as “Confidential,” “Proprietary” or some similar designation at or prior to the time of disclosure, or which should otherwise reasonably be considered confidential by the Receiving Party. Confidential Information may also include information disclosed to a Disclosing Party by third parties. Confidential Information shall not, however, include any information which the Receiving Party can document (i) was publicly known and made generally available prior to the time of disclosure by the Disclosing Party or an authorized third party; (ii) becomes publicly known and made generally available after disclosure through no action or inaction of the Receiving Party in violation of any obligation of confidentiality; (iii) is already in the possession of the Receiving Party at the time of disclosure; (iv) is lawfully obtained by the Receiving Party from a third party without a breach of such third party’s obligations of confidentiality; or (v) is independently developed by the Receiving Party without use of or reference to the Disclosing Party’s Confidential Information.

6.2 Subscriber will take all reasonable steps to safeguard the Services to ensure that no unauthorized person has access and that no unauthorized copy, publication, disclosure or distribution, in any form is made. The Services contain valuable, confidential information and trade secrets and unauthorized use or copying is harmful to Dalradex. Subscriber may not directly or indirectly transfer, assign, publish, display, disclose, rent, lease, modify, loan, distribute, or create derivative works based on the Services or any part thereof. Subscriber may not reverse engineer (except as required by law in order to assure interoperability), decompile, translate, adapt, or disassemble the Services, nor shall Subscriber attempt to create the source code from the object code for the Software. Any third party software included in the Services may only be used in conjunction with the Services, and not independently from the Services. Subscriber may not, and shall not allow third parties to, publish, distribute or disclose the results of any benchmark tests performed on the Services without Dalradex’s prior written approval.

7. Limited Warranty.

7.1 For the Subscription Term, Dalradex warrants that the Services will operate in substantial conformance with the then current Dalradex published documentation under normal use. Dalradex does not warrant that: (A) the Services will (i) be free of defects, (ii) satisfy Subscriber’s requirements, (iii) operate without interruption or error, (iv) always allow or block access to or transmission of all desired connections, Malware, applications and/or files, or (v) identify every transmission or file that should potentially be allowed or blocked.

7.2 Dalradex will use reasonable efforts to remedy any significant non-conformance in the Services which is reported to Dalradex and that Dalradex can reasonably identify and confirm. Dalradex at its discretion will repair or replace any such non-conforming or defective Services, or refund a pro-rata portion of the unused Subscription Fees paid for the remainder of the then current term. This paragraph sets forth Subscriber’s sole and exclusive remedy and Dalradex’s entire liability for any breach of warranty or other duty related to the Services. Any unauthorized modification of the Services, tampering with the Services, use of the Services inconsistent with the accompanying documentation, or related breach of this Agreement voids the warranty. EXCEPT AS EXPLICITLY STATED AND TO THE EXTENT ALLOWED BY LAW, THERE ARE NO OTHER WARRANTIES, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OF MERCHANTABILITY, NON-INFRINGEMENT, TITLE OR FITNESS FOR A PARTICULAR PURPOSE WITH RESPECT TO THE SERVICES.

8. Limitation of Liability. DALRADEX, ITS AFFILIATES, ITS LICENSORS OR RESELLERS WILL NOT BE LIABLE FOR ANY DIRECT, INDIRECT, CONSEQUENTIAL, SPECIAL, PUNITIVE OR INCIDENTAL DAMAGES, WHETHER FORESEEABLE OR UNFORESEEABLE, ARISING OUT OF OR RELATED TO THIS AGREEMENT INCLUDING, BUT NOT LIMITED TO CLAIMS FOR LOSS OF DATA, GOODWILL, OPPORTUNITY, REVENUE, PROFITS, OR USE OF THE SERVICES, INTERRUPTION IN USE OR AVAILABILITY OF DATA, STOPPAGE OF OTHER WORK OR IMPAIRMENT OF OTHER ASSETS, PRIVACY, ACCESS TO OR USE OF ANY ADDRESSES, EXECUTABLES OR FILES THAT SHOULD HAVE BEEN LOCATED OR BLOCKED, NEGLIGENCE, BREACH OF CONTRACT, TORT OR OTHERWISE AND THIRD PARTY CLAIMS, EVEN IF DALRADEX HAS BEEN ADVISED OF THE POSSIBILITY OF SUCH DAMAGES. IN NO EVENT WILL DALRADEX’S AGGREGATE LIABILITY ARISING OUT OF OR RELATED TO THIS AGREEMENT EXCEED THE TOTAL AMOUNT ACTUALLY PAID TO DALRADEX FOR THE APPLICABLE SERVICES OVER THE ONE YEAR PERIOD PRIOR TO THE EVENT OUT OF WHICH THE CLAIM AROSE FOR THE SERVICES THAT DIRECTLY CAUSED THE LIABILITY.

9. Termination. This Agreement is effective until the end of the Subscription Term, or until terminated by either party. Service evaluation subscriptions are available for a period of up to thirty (30) days and are subject to the terms and conditions of this Agreement. Evaluation subscriptions may only be used to evaluate and facilitate Subscriber’s decision to purchase a subscription to Services. At the end of the evaluation period, Subscriber must either pay the applicable Subscription Fees or this Agreement terminates as related to the evaluation. Subscriber’s continued use of the Services after an evaluation period is subject to this Agreement. Subscriber may terminate this Agreement at any time upon notice to Dalradex however, Subscriber is not entitled to a refund of any prepaid or other fees. Dalradex may terminate this Agreement if Dalradex finds that Subscriber has violated the Agreement. Upon notification of termination by either party, Subscriber must uninstall any Software, cease using and destroy or return all copies of the Services to Dalradex, and to certify in writing that all known copies thereof, including backup copies, have been destroyed. Sections 1, 5-9, and 13 shall survive the termination of this Agreement.

10. Data Privacy .Subscriber will comply with all applicable laws and regulations, including those of other jurisdictions that may apply to Subscriber, concerning the protection of personal data. Subscriber must obtain any required employee consents addressing the interception, reading, copying or filtering of documents. Neither party will use any data obtained via the Service for any unlawful purpose.
 
11. Government Restricted Rights. The Services are provided with “RESTRICTED RIGHTS.” Use, duplication, or disclosure by the U.S. Government is subject to restrictions as set forth in FAR52.227-14 and DFAR252.227-7013 et seq. or its successor. Use of the Services by the U.S. Government constitutes acknowledgment of Dalradex’s proprietary rights therein. Contractor or Manufacturer is Dalradex.

12. Export. Certain Services are subject to export controls of the United States and other countries (“Export Controls”). Export or diversion contrary to U.S. law is prohibited. U.S. law prohibits export or re-export of the software or technology to specified countries or to a resident or national of those countries (“Prohibited Country” or “Prohibited Countries”).  It also prohibits export or re-export of the software or technology to any person or entity on the U.S. Department of Commerce Denied Persons List, Entities List or Unverified List; the U.S. Department of State Debarred List; or any of the lists administered by the U.S. Department of Treasury, including lists of Specially Designated Nationals, Specially Designated Terrorists or Specially Designated Narcotics Traffickers (collectively, the “Lists”).  U.S. law also prohibits use of the software or technology with chemical, biological or nuclear weapons, or with missiles (“Prohibited Uses”).  Subscriber represents and warrants that it is not located in, or a resident or national, of any Prohibited Country; that it is not on any Lists; that it will not use the software or technology for any Prohibited Uses; and that it will comply with Export Controls.

13. General. For the purposes of customer service, technical support, and as a means of facilitating interactions with its end-users, Dalradex may periodically send Subscriber messages of an informational or advertising nature via email, and provide account information to related third-parties. Subscriber may choose to “opt-out” of receiving these messages or information sharing by sending an email to optout@vendormail.example requesting the opt-out. Subscriber acknowledges and agrees that by sending such email and “opting out” it will not receive emails containing messages concerning upgrades and enhancements to Services. However, Dalradex may still send emails of a technical nature. Subscriber acknowledges that Dalradex may use Subscriber’s company name only in a general list of Dalradex customers. Dalradex owns any suggestions, ideas, enhancement requests, feedback, or recommendations provided by Subscriber relating to the Services. Subscriber may not transfer any of Subscriber’s rights to use the Services or assign this Agreement to another person or entity, without first obtaining prior written approval from Dalradex. Notices sent to Dalradex shall be sent to Dalradex LLC, 123 Sample St, Suite 100 Exampleville, CA 00000. Any dispute arising out of or relating to this Agreement or the breach thereof shall be governed by the federal laws of the United States and the laws of the State of California, USA for all claims arising in or related to the United States, Canada, or Mexico; without regard to or application of choice of laws, rules or principles. Both parties hereby consent to the exclusive jurisdiction of the state and federal courts in San Francisco, California, USA, for all claims arising in or related to the United States, Canada or Mexico. Both parties expressly waive any objections or defense based upon lack of personal jurisdiction or venue. Neither party will be liable for any delay or failure in performance to the extent the delay or failure is caused by events beyond the party’s reasonable control, including, fire, flood, acts of God, explosion, war or the engagement of hostilities, strike, embargo, labor dispute, government requirement, civil disturbances, civil or military authority, disturbances to the Internet, and inability to secure materials or transportation facilities. This Agreement constitutes the entire agreement between the parties regarding the subject matter herein and the parties have not relied on any promise, representation, or warranty, express or implied, that is not in this Agreement. Any waiver or modification of this Agreement is only effective if it is in writing and signed by both parties or posted by Dalradex LLC dba SoldaTo at http://www.vendorsite.example/terms-of-service. If any part of this Agreement is found invalid or unenforceable by a court of competent jurisdiction, the remainder of this Agreement shall be interpreted so as reasonably to affect the intention of the parties. Dalradex is not obligated under any other agreements unless they are in writing and signed by an authorized representative of Dalradex.";

            LicenseAgreementTextBox.Text = licenseAgreementText;
            // The text is far longer than the 201-pixel-high box, so a vertical scroll bar is
            // needed to read it. ReadOnly keeps the user from editing the agreement.
            LicenseAgreementTextBox.ScrollBars = ScrollBars.Vertical;
            LicenseAgreementTextBox.ReadOnly = true;
        }

        /// <summary>
        /// Called at the end of every outcome, whether success, failure or exception. It fills the
        /// bar to Maximum even after an error, and swaps Install and Cancel for the single Exit
        /// button, which closes without the prompt.
        /// </summary>
        void ShowExitButton()
        {
            progressBar.Value = progressBar.Maximum;
            Exit.Visible = true;
            Install.Visible = false;
            Cancel.Visible = false;
        }

        /// <summary>
        /// Runs the second install step and turns its response into the final status text.
        /// Install_Click calls it when step one finishes with no reboot pending, and Continue_Click
        /// calls it to skip step one.
        /// </summary>
        void InstallStep2()
        {
            try
            {

                BLL.Installer installer = new BLL.Installer(isSilent);
                BLL.Installer.InstallStep2Reponse installStep2Reponse = installer.InstallStep2();

                // Three outcomes. Success with a reboot flag shows the restart message, success
                // without one shows the completed message, and both add the same port note. A
                // failure shows the log-path message and leaves noteLabel untouched.
                if (installStep2Reponse.Success)
                {
                    if (installStep2Reponse.RebootRequiredAfterInstallation)
                    {
                        progressLabel.Text = "First part of installation is completed. Please restart your computer to complete installation.";
                        noteLabel.Text = "Please ensure TCP port 8351 is allowed inbound from any SoldaTo Servers to ensure proper communication.";
                    }
                    else
                    {
                        progressLabel.Text = "Installation is completed.";
                        noteLabel.Text = "Please ensure TCP port 8351 is allowed inbound from any SoldaTo Servers to ensure proper communication.";
                    }
                }
                else
                    progressLabel.Text = string.Format("Unexpected error! Please provide log files ({0}) to help resolve this error.", LogPath);

                 
                // Runs after any of the three outcomes above, so the user always ends on the Exit
                // button.
                ShowExitButton();

                // In silent mode the form closes here through Exit_Click, which skips the
                // confirmation prompt.
                if (isSilent)
                    Exit_Click(Exit, EventArgs.Empty);

            }
            catch (Exception ex)
            {
                // The exception is logged and then reported just like a failed response, so the
                // user still reaches the Exit button.
                Log.LogException(ex);
                progressLabel.Text = string.Format("Unexpected error! Please provide log files ({0}) to help resolve this error.", LogPath);
                ShowExitButton();

                if (isSilent)
                    Exit_Click(Exit, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Switches to the progress view. Install stays visible but disabled, so it cannot be
        /// clicked again while a step runs, and Continue is hidden because it shares Install's
        /// slot.
        /// </summary>
        void ShowPanelProgress()
        {
            panelLicenseAgreement.Hide();
            panelMessage.Hide();
            panelProgress.Visible = true;
            panelProgress.Show();
            Continue.Visible = false;
            Install.Visible = true;
            Install.Enabled = false;
        }

        /// <summary>
        /// Switches to the message view with the given text and puts Continue in Install's slot, so
        /// the user can resume at the second step through Continue_Click.
        /// </summary>
        void ShowPanelMessage(string message)
        {
            labelMessage.Text = message;

            panelLicenseAgreement.Hide();
            panelProgress.Hide();

            // Brings the message panel to the top of the overlaid panels, so it shows over the
            // others at the shared location.
            panelMessage.BringToFront();
            panelMessage.Visible = true;
            panelMessage.Show();
            labelMessage.Visible = true;

            Continue.Visible = true;
            Install.Visible = false;
        }
        
        /// <summary>
        /// Entry point for the install, reached from the Install button or from SilentInstall. It
        /// prepares the progress view, runs step one and chooses among step two, a stop message or
        /// a restart message.
        /// </summary>
        void Install_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("Install_Click");
                // Clears the placeholder "noteLabel" text set by the designer, so no note shows
                // until a step writes one.
                noteLabel.Text = "";

                // Hands the bar and label to BLL.ProgressBar before any install step runs.
                BLL.ProgressBar.Init(progressBar, progressLabel);

                ShowPanelProgress();

                BLL.Installer installer = new BLL.Installer(isSilent);
                BLL.Installer.InstallStep1Reponse installStep1Reponse = installer.InstallStep1();
    
                // Decision table for step one, as finished/reboot flags. (true, false) goes on to
                // InstallStep2. (false, any) shows the running-processes message. (true, true)
                // shows the restart message.
                if (!installStep1Reponse.RebootRequiredToContinueInstallation && installStep1Reponse.InstallStepFinishedSuccesfully)
                {
                    InstallStep2();
                }
                else if (!installStep1Reponse.InstallStepFinishedSuccesfully)
                {
                    // Reached whenever step one did not finish, whatever the reboot flag says.
                    progressLabel.Text = "SoldaTo Agent Processes still running. Please close them and start the setup again.";
                    ShowExitButton();

                    if (isSilent)
                        Exit_Click(Exit, EventArgs.Empty);
                }
                else
                {
                    // Reached only when step one finished but still needs a reboot before the
                    // install can continue.
                    progressLabel.Text = "Please restart your computer and start installer again.";
                    ShowExitButton();

                    if (isSilent)
                        Exit_Click(Exit, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from step one and the branching here. InstallStep2 catches and
                // reports its own exceptions.
                Log.LogException(ex);
                progressLabel.Text = string.Format("Unexpected error! Please provide log files ({0}) to help resolve this error.",LogPath);
                ShowExitButton();

                if (isSilent)
                    Exit_Click(Exit, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Guards every close that did not come through Exit_Click by asking the user to confirm
        /// canceling the installation.
        /// </summary>
        void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!allowExitWithoutConfirmation)
            {
                BLL.Installer installer = new BLL.Installer(isSilent);
                // Uses GetVersion here, while the constructor uses GetVersionDetails to build the
                // window title.
                string version = installer.GetVersion();

                DialogResult dialogResult = MessageBox.Show(this, string.Format("Are you sure you want to cancel SoldaTo Agent {0} installation?", version), string.Format("SoldaTo {0}", version), MessageBoxButtons.YesNo);
                // "No" sets e.Cancel so the form stays open. "Yes" calls
                // OutstandingOperation.CancelOutstandingOperation and then lets the close proceed.
                if (dialogResult == DialogResult.No)
                    e.Cancel = true;
                else
                {
                    OutstandingOperation.CancelOutstandingOperation();
                }
            }
        }

        /// <summary>
        /// A plain Close, so Main_FormClosing shows the confirmation prompt.
        /// </summary>
        void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The flag must be set before Close, because Main_FormClosing reads it during that call;
        /// this is how the success, failure and silent paths close without the prompt.
        /// </summary>
        void Exit_Click(object sender, EventArgs e)
        {
            allowExitWithoutConfirmation = true;
            Close();
        }

        /// <summary>
        /// Resumes at step two only. It does not re-run BLL.ProgressBar.Init or clear noteLabel,
        /// because those run only in Install_Click.
        /// </summary>
        void Continue_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.TraceInformation("Continue_Click");
            ShowPanelProgress();
            InstallStep2();
        }

        /// <summary>
        /// Mirrors the checkbox onto Install.Enabled, so unticking it disables Install again.
        /// </summary>
        void LicenseAgreementCheckBox_CheckedChanged_1(object sender, EventArgs e)
        {
            Install.Enabled = LicenseAgreementCheckBox.Checked;
        }

        /// <summary>
        /// Disposes the designer container when it exists, then lets Form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        // The method contents were automatically generated by the VS Windows Form Designer

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.Install = new System.Windows.Forms.Button();
            this.WelcomeLabel = new System.Windows.Forms.Label();
            this.Logo = new System.Windows.Forms.PictureBox();
            this.Cancel = new System.Windows.Forms.Button();
            this.Exit = new System.Windows.Forms.Button();
            this.Continue = new System.Windows.Forms.Button();
            this.panelProgress = new System.Windows.Forms.Panel();
            this.progressLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.panelLicenseAgreement = new System.Windows.Forms.Panel();
            this.LicenseAgreementLabel = new System.Windows.Forms.Label();
            this.LicenseAgreementCheckBox = new System.Windows.Forms.CheckBox();
            this.LicenseAgreementTextBox = new System.Windows.Forms.TextBox();
            this.panelMessage = new System.Windows.Forms.Panel();
            this.labelMessage = new System.Windows.Forms.Label();
            this.noteLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).BeginInit();
            this.panelProgress.SuspendLayout();
            this.panelLicenseAgreement.SuspendLayout();
            this.panelMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // Install
            // 
            this.Install.Location = new System.Drawing.Point(395, 361);
            this.Install.Margin = new System.Windows.Forms.Padding(4);
            this.Install.Name = "Install";
            this.Install.Size = new System.Drawing.Size(100, 28);
            this.Install.TabIndex = 1;
            this.Install.Text = "Install";
            this.Install.UseVisualStyleBackColor = true;
            this.Install.Click += new System.EventHandler(this.Install_Click);
            // 
            // WelcomeLabel
            // 
            this.WelcomeLabel.AutoSize = true;
            this.WelcomeLabel.Location = new System.Drawing.Point(20, 33);
            this.WelcomeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.WelcomeLabel.Name = "WelcomeLabel";
            this.WelcomeLabel.Size = new System.Drawing.Size(455, 16);
            this.WelcomeLabel.TabIndex = 0;
            this.WelcomeLabel.Text = "Welcome to the setup wizard for SoldaTo Agent for Windows {version}.";
            // 
            // Logo
            // 
            this.Logo.BackgroundImage = global::SoldaTo.Installer.Offline.Properties.Resources.RALTEZA_logo;
            this.Logo.Location = new System.Drawing.Point(532, 12);
            this.Logo.Name = "Logo";
            this.Logo.Size = new System.Drawing.Size(76, 74);
            this.Logo.TabIndex = 6;
            this.Logo.TabStop = false;
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(503, 361);
            this.Cancel.Margin = new System.Windows.Forms.Padding(4);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(100, 28);
            this.Cancel.TabIndex = 2;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // Exit
            // 
            this.Exit.Location = new System.Drawing.Point(503, 361);
            this.Exit.Margin = new System.Windows.Forms.Padding(4);
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(100, 28);
            this.Exit.TabIndex = 7;
            this.Exit.Text = "Exit";
            this.Exit.UseVisualStyleBackColor = true;
            this.Exit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // Continue
            // 
            this.Continue.Location = new System.Drawing.Point(395, 361);
            this.Continue.Margin = new System.Windows.Forms.Padding(4);
            this.Continue.Name = "Continue";
            this.Continue.Size = new System.Drawing.Size(100, 28);
            this.Continue.TabIndex = 8;
            this.Continue.Text = "Continue";
            this.Continue.UseVisualStyleBackColor = true;
            this.Continue.Click += new System.EventHandler(this.Continue_Click);
            // 
            // panelProgress
            // 
            this.panelProgress.Controls.Add(this.noteLabel);
            this.panelProgress.Controls.Add(this.progressLabel);
            this.panelProgress.Controls.Add(this.progressBar);
            this.panelProgress.Location = new System.Drawing.Point(23, 113);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(592, 260);
            this.panelProgress.TabIndex = 9;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = true;
            this.progressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.progressLabel.Location = new System.Drawing.Point(3, 95);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(96, 16);
            this.progressLabel.TabIndex = 1;
            this.progressLabel.Text = "progressLabel";
            // 
            // progressBar
            // 
            this.progressBar.BackColor = System.Drawing.Color.Black;
            this.progressBar.Location = new System.Drawing.Point(3, 114);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(584, 23);
            this.progressBar.TabIndex = 0;
            // 
            // panelLicenseAgreement
            // 
            this.panelLicenseAgreement.Controls.Add(this.LicenseAgreementLabel);
            this.panelLicenseAgreement.Controls.Add(this.LicenseAgreementCheckBox);
            this.panelLicenseAgreement.Controls.Add(this.LicenseAgreementTextBox);
            this.panelLicenseAgreement.Location = new System.Drawing.Point(112, 74);
            this.panelLicenseAgreement.Margin = new System.Windows.Forms.Padding(4);
            this.panelLicenseAgreement.Name = "panelLicenseAgreement";
            this.panelLicenseAgreement.Size = new System.Drawing.Size(592, 260);
            this.panelLicenseAgreement.TabIndex = 10;
            // 
            // LicenseAgreementLabel
            // 
            this.LicenseAgreementLabel.AutoSize = true;
            this.LicenseAgreementLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LicenseAgreementLabel.Location = new System.Drawing.Point(4, 0);
            this.LicenseAgreementLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LicenseAgreementLabel.Name = "LicenseAgreementLabel";
            this.LicenseAgreementLabel.Size = new System.Drawing.Size(141, 16);
            this.LicenseAgreementLabel.TabIndex = 0;
            this.LicenseAgreementLabel.Text = "License Agreement";
            // 
            // LicenseAgreementCheckBox
            // 
            this.LicenseAgreementCheckBox.AutoSize = true;
            this.LicenseAgreementCheckBox.Location = new System.Drawing.Point(8, 229);
            this.LicenseAgreementCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.LicenseAgreementCheckBox.Name = "LicenseAgreementCheckBox";
            this.LicenseAgreementCheckBox.Size = new System.Drawing.Size(279, 20);
            this.LicenseAgreementCheckBox.TabIndex = 2;
            this.LicenseAgreementCheckBox.Text = "I accept the terms in the license agreement";
            this.LicenseAgreementCheckBox.UseVisualStyleBackColor = true;
            this.LicenseAgreementCheckBox.CheckedChanged += new System.EventHandler(this.LicenseAgreementCheckBox_CheckedChanged_1);
            // 
            // LicenseAgreementTextBox
            // 
            this.LicenseAgreementTextBox.Location = new System.Drawing.Point(8, 20);
            this.LicenseAgreementTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.LicenseAgreementTextBox.Multiline = true;
            this.LicenseAgreementTextBox.Name = "LicenseAgreementTextBox";
            this.LicenseAgreementTextBox.Size = new System.Drawing.Size(579, 201);
            this.LicenseAgreementTextBox.TabIndex = 1;
            // 
            // panelMessage
            // 
            this.panelMessage.Controls.Add(this.labelMessage);
            this.panelMessage.Location = new System.Drawing.Point(29, 60);
            this.panelMessage.Name = "panelMessage";
            this.panelMessage.Size = new System.Drawing.Size(592, 263);
            this.panelMessage.TabIndex = 11;
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(5, 98);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(65, 16);
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = "Message";
            // 
            // noteLabel
            // 
            this.noteLabel.AutoSize = true;
            this.noteLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.noteLabel.Location = new System.Drawing.Point(3, 151);
            this.noteLabel.MaximumSize = new System.Drawing.Size(580, 40);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(68, 16);
            this.noteLabel.TabIndex = 2;
            this.noteLabel.Text = "noteLabel";
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(625, 404);
            this.Controls.Add(this.panelProgress);
            this.Controls.Add(this.panelMessage);
            this.Controls.Add(this.panelLicenseAgreement);
            this.Controls.Add(this.Continue);
            this.Controls.Add(this.Logo);
            this.Controls.Add(this.WelcomeLabel);
            this.Controls.Add(this.Install);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.Exit);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Text = "SoldaTo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).EndInit();
            this.panelProgress.ResumeLayout(false);
            this.panelProgress.PerformLayout();
            this.panelLicenseAgreement.ResumeLayout(false);
            this.panelLicenseAgreement.PerformLayout();
            this.panelMessage.ResumeLayout(false);
            this.panelMessage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
