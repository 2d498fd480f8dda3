using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The evaluation page; reached on the first start, before any trial has begun.
    /// </summary>
    public partial class EvaluationRegistrationView : Page
    {
        public EvaluationRegistrationView()
        {
            InitializeComponent();
        }
    }
}
