/*
 * Lists two notification body template kinds: initiator, and action or notified.
 */
namespace WFLHTMLCONVERTOR
{
    public enum NotificationBodyTemplate
    {
        InitiatorTemplate,
        ActionOrNotifiedTemplate
    }
}
