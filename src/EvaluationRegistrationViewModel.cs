using System;
using System.Data;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// View model for the evaluation page: starts the 30-day trial that the start code checks in
    /// TempLicense, then goes to the sign-in page.
    /// </summary>
    class EvaluationRegistrationViewModel : BaseViewModel
    {
        public EvaluationRegistrationViewModel()
        {
            StartEvaluation = new RelayCommand(StartEvaluationPressed);
        }

        private ICommand startEvaluation;
        public ICommand StartEvaluation
        {
            get { return startEvaluation; }
            set { startEvaluation = value; }
        }

        /// <summary>
        /// A trial that has already started keeps its first date. The date is stored as
        /// yyyy-MM-dd in the user's culture and calendar, the culture in which VerifyTempLicense
        /// reads it back with DateTime.TryParse.
        /// </summary>
        private void StartEvaluationPressed(object parameter)
        {
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                db.Establish_DB_Command("SELECT * FROM TempLicense");
                using (DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count == 0)
                    {
                        db.Establish_DB_Command("INSERT INTO TempLicense (HasTempLicense, TempLicenseCreationDate) VALUES (@hastemplicense, @creationdate)");
                        db.CmdToExecute.Parameters.AddWithValue("@hastemplicense", true);
                        db.CmdToExecute.Parameters.AddWithValue("@creationdate", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.Execute_SQL();
                    }
                }
                db.Close_DB_Connection();
            }
            ChangePageToSignOut(null);
        }
    }
}
