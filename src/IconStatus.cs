/*
 * Three icon states, declared in order: Normal, LookAhead, PendingAlert.
 */
namespace HealthMonitor
{
    public enum IconStatus { Normal, LookAhead, PendingAlert };
}
