/*
 * Lists the push platforms; each value's name becomes the platform key in the published JSON
 * message, so renaming one changes that key.
 */
namespace SOLTAZO.AWSConnector
{
    public enum SNSDevicePlatfrom
    {
        GCM
        ,
        APNS
        ,
        ADM
        ,
        WNS
        ,
        MPNS
        ,
        /// <summary>
        /// Shares the "aps" wrapper with APNS when the message is formatted.
        /// </summary>
        APNS_SANDBOX
    }
}
