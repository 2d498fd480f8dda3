/*
 * Holds one filter rule as three strings: whether matches are included or excluded, which field is
 * matched, and the value to match.
 */
namespace HealthMonitor
{
    public class Filter
    {
        private string method;
        private string filterBy;
        private string argument;

        public string Method
        {
            get => method;
            set => method = value;
        }

        public string FilterBy
        {
            get => filterBy;
            set => filterBy = value;
        }

        public string Argument
        {
            get => argument;
            set => argument = value;
        }

        public Filter(string Method, string FilterBy, string Argument)
        {
            this.Method = Method;
            this.FilterBy = FilterBy;
            this.Argument = Argument;
        }

        /// <summary>
        /// Every field starts as an empty string rather than null, so reading a field that was
        /// never set gives an empty string.
        /// </summary>
        public Filter()
        {
            this.Method = "";
            this.FilterBy = "";
            this.Argument = "";
        }
    }
}
