using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SearchTableWorks
{
    using Structure;
    using File = System.IO.File;

    /// <summary>
    /// A Screen which should be used in order to show the progress of updating a search table.
    /// </summary>
    public class BuildSearchTableScreen : Form
    {
        #region Fields

        private readonly SearchTableProfile m_SearchTableProfile;

        private readonly SearchTableManager m_SearchTableManager;

        private IContainer components;

        private ProgressBar progressBar1;

        private Label labelReminingTime;

        private long m_StartTicks = -1;

        private long m_LastRemainingTicks = -1;

        private string m_LabelTimePrefix = String.Empty;

        private string _dbPath = String.Empty;

        /// <summary>
        /// An initializing constructor. 
        ///  - Initializes the GUI components.
        ///  - Creates the SearchTableManager.
        ///  - Adds notification events to the SearchTableManager.
        /// </summary>
        /// <param name="profile">The search table profile for the search table update.</param>
        /// <param name="databaseFileName">The target database.</param>
        /// <param name="databasePassword">The password for the target database.</param>
        /// <param name="searchTableType">The target search table type. (Legacy, Sub or Default)</param>
        public BuildSearchTableScreen(
            SearchTableProfile profile, string databaseFileName, string databasePassword,
            SearchTableWorksEnums.SearchTableType searchTableType = SearchTableWorksEnums.SearchTableType.Default
            )
        {
            // These defaults are set before the form can be shown. While DialogResult is Abort,
            // any close other than a finished build asks the user to confirm.
            AlwaysRefill = true;
            OverrideExisting = true;
            DialogResult = DialogResult.Abort;

            // This check runs before the manager is created, so a missing database file never
            // opens anything.
            if (!File.Exists(databaseFileName))
            {
                throw new FileNotFoundException();
            }
            _dbPath = databaseFileName;


            InitializeComponent();

            m_SearchTableProfile = profile;
            m_SearchTableManager = new SearchTableManager(databaseFileName, databasePassword, searchTableType);
            // The handlers are attached before Shown can start the build, so no progress or finish
            // event is lost.
            m_SearchTableManager.OnProgressChanged += m_SearchTableManager_OnProgressChanged;
            m_SearchTableManager.OnFinished += m_SearchTableManager_OnFinished;

            // The build starts only once the window is visible, so the first progress update has a
            // bar to draw on.
            Shown += ProgressScreen_Shown;
        }


        #endregion

        #region Properties

        /// <summary>
        /// A boolean indicating if the old tuples should be deleted.
        /// </summary>
        public bool OverrideExisting { get; set; }

        /// <summary>
        /// A boolean indicating if NaG information should be overwritten/compensated.
        /// </summary>
        public bool AlwaysRefill { get; set; }

        #endregion

        #region Methods

        protected void m_SearchTableManager_OnFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // DialogResult must be set before Close. When it is OK, FormClosing skips the
            // confirmation prompt.
            DialogResult = e.Cancelled ? DialogResult.Abort : DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Is called when the form was shown. Starts the search table update process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ProgressScreen_Shown(object sender, EventArgs e)
        {
            // The missing language information is filled synchronously and completes before the
            // search table build starts.
            FillMissingLanguageInfos();
            m_SearchTableManager.BuildSearchTableInDb(m_SearchTableProfile.Languages, m_SearchTableProfile.Criteria, OverrideExisting, AlwaysRefill);
        }

        /// <summary>
        /// This method calculates the remaining time for the current progress.
        /// Also updating the GUI components.
        /// </summary>
        /// <param name="percent">The inidicator how much the progress has accomplished.</param>
        protected void SetProgress(int percent)
        {
           // The first progress report starts the clock, so the time before it does not count
           // toward the estimate.
           if (m_StartTicks == -1)
            {
                m_StartTicks = DateTime.Now.Ticks;
            }

            // percent must lie within the progress bar range (0 to 100 by default), or the setter
            // throws.
            progressBar1.Value = percent;

            // At 0 percent there is no rate to project, and dividing by percent would fail.
            if (percent > 0)
            {
                // reminingTime = ellapsedTime * (100 - percent / percent)
                long ellapsedTicks = DateTime.Now.Ticks - m_StartTicks;
                // The estimate is elapsed × (100 − p) / p. For example, 60 s elapsed at 25 percent
                // gives 60 × 75 / 25 = 180 s left.
                double remainingtPercentage = (double)(100-percent) / (double)percent;
                long remainingTicks = (long)(ellapsedTicks * remainingtPercentage);

                // Only a lower estimate replaces the shown one, so the label never jumps upward.
                // The first estimate is always shown.
                if (remainingTicks < m_LastRemainingTicks || m_LastRemainingTicks == -1)
                {
                    m_LastRemainingTicks = remainingTicks;

                    if (labelReminingTime != null)
                    {
                        // The tick count is turned into a DateTime only to format it. HH wraps at
                        // 24 hours, so an estimate of 25 hours shows as 01:00:00.
                        DateTime remaining = new DateTime(m_LastRemainingTicks);
                        labelReminingTime.Text = String.Format("{0} {1}", m_LabelTimePrefix, remaining.ToString("HH:mm:ss"));
                    }
                }
            }
        }

        protected void m_SearchTableManager_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SetProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Disables the dialog method.
        /// </summary>
        private new void Show()
        {
            // Hiding Show forces use as a modal dialog through ShowDialog. The hiding applies only
            // when the call goes through this type; a call through a Form reference still reaches
            // the base Show.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Disables the dialog method.
        /// </summary>
        private new void Show(IWin32Window owner)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Checks, if the user really wants to exit the process if the form is shown in a dialog mode. 
        /// Shows a new informational message to the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the finished handler sets OK, so every other close asks first. The prompt
            // defaults to the second button, and any answer but Yes keeps the form open.
            if (DialogResult != DialogResult.OK)
            {
                //ask user if he really wants to cancel
                var result = MessageBox.Show(AppRes.msgAbortText, AppRes.msgAbortTitle,
                                             MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                             MessageBoxDefaultButton.Button2);
                if (result != DialogResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }

        private void BuildSearchTableScreen_Load(object sender, EventArgs e)
        {
            Text = AppRes.formTitle;
            // The prefix is kept so that SetProgress can build the label text later.
            m_LabelTimePrefix = AppRes.labelReminingTime;
            labelReminingTime.Text = String.Format("{0} {1}", m_LabelTimePrefix, AppRes.textPleaseWait);
        }

        /// <summary>
        /// Fills in missing country information for the profile languages before the build. The
        /// connection is closed in finally even when a helper throws.
        /// </summary>
        private void FillMissingLanguageInfos()
        {
            var db = new DBA(_dbPath);
            db.OpenDBConnection();

            try
            {
                // Incmplete languages refers to "Country of first availability", etc.
                List<int> incompleteLdi;
                int insertedLdiRows;
                // The returned count only decides whether any language is incomplete. The variable
                // is reset and added up again below.
                if ((insertedLdiRows = LdiTableHelper.GetIncompleteLanguages(LdiTableHelper.LanguageDependentTable.Country, m_SearchTableProfile.Languages, db, out incompleteLdi)) > 0)
                {
                    // The first language in this list that the profile contains becomes the source
                    // for all other incomplete languages. Changing the order changes which
                    // language is used.
                    var priorityLanguages = new[] { 2057, 1033, 1034, 1031, 1036 };

                    var isSomeKindOfEnglish = false;
                    insertedLdiRows = 0;
                    foreach (var priorityLang in priorityLanguages)
                    {
                        if (m_SearchTableProfile.Languages.Contains(priorityLang))
                        {
                            // The source language is filled on its own first and then removed, so
                            // it is not filled from itself.
                            if (incompleteLdi.Contains(priorityLang))
                            {
                                var priorityList = new List<int>();
                                priorityList.Add(priorityLang);

                                insertedLdiRows += LdiTableHelper.FillLanguageDependentInfos(priorityList, db);
                                incompleteLdi.Remove(priorityLang);
                            }
                            insertedLdiRows += LdiTableHelper.FillLanguageDependentInfos(incompleteLdi, priorityLang, db);
                            isSomeKindOfEnglish = true;
                            // Only the first matching priority language is used.
                            break;
                        }
                    }

                    if (!isSomeKindOfEnglish)
                    {
                        // When the profile holds none of the priority languages, 0 is passed as
                        // the source language.
                        insertedLdiRows = LdiTableHelper.FillLanguageDependentInfos(incompleteLdi, 0, db);
                    }
                }
            }
            finally 
            {
                db.CloseDBConnection();
            }
        }

        /// <summary>
        /// Clean-up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // The manager is disposed whatever the value of disposing. Its exceptions are
            // swallowed so that base.Dispose always runs.
            if (m_SearchTableManager != null)
            {
                try
                {
                    m_SearchTableManager.Dispose();
                }
                catch
                {
                    //ignored
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the GUI components for the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelReminingTime = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.progressBar1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this.progressBar1.Location = new System.Drawing.Point(9, 78);
            this.progressBar1.Margin = new Padding(0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(237, 23);
            this.progressBar1.TabIndex = 0;

            this.labelReminingTime.AutoSize = true;
            this.labelReminingTime.Location = new System.Drawing.Point(6, 36);
            this.labelReminingTime.Name = "labelReminingTime";
            this.labelReminingTime.Size = new System.Drawing.Size(82, 13);
            this.labelReminingTime.TabIndex = 2;
            this.labelReminingTime.Text = "Remaining time:";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(255, 110);
            this.Controls.Add(this.labelReminingTime);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "BuildSearchTableScreen";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Creating search table...";

            this.Load += this.BuildSearchTableScreen_Load;
            this.FormClosing += this.ProgressScreen_FormClosing;

            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
