/*
 * Declares an empty class with a do-nothing constructor and no state.
 */
using HealthMonitor;

namespace HealthMonitor
{
    class ConfigurationManager
    {
        public ConfigurationManager()
        {
        }

    }   

 
}
