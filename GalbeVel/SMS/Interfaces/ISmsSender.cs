/*
 * Contract for a provider-specific sender that delivers one IMessage.
 */
namespace GalbeVel.SMS.Interfaces
{
    interface ISmsSender
    {
        bool SendSms(IMessage smsData);
    }
}
