/*
 * Runs each client once in sequence and prints each result. An AWSConnector creates an SNS device
 * endpoint, pushes to it and deletes it, all inside a using block that disposes the connector
 * afterwards. A Mailer then sends one e-mail over SMTP on port 2525. Finally the KAP sender and
 * the Plivo sender each send one SMS to the same number list.
 */
using System;
using System.Collections.Generic;
using Amazon;
using GalbeVel;
using GalbeVel.SMS.KAP;
using GalbeVel.SMS.KAP.Models;
using GalbeVel.SMS.Plivo;
using GalbeVel.SMS.Plivo.Models;
using SOLTAZO.AWSConnector;

namespace Example
{
    /// <summary>
    /// Uses each part once against the stand-ins that stubs/start.sh starts; AWS_ENDPOINT_URL_SNS points the SDK at the SNS one.
    /// </summary>
    class Program
    {
        private const string GCM_APP_ARN = "arn:aws:sns:us-east-1:123456789012:app/GCM/backend-gcm";

        static void Main()
        {
            using (var connector = new AWSConnector("test", "test", RegionEndpoint.USEast1))
            {
                // The returned endpoint ARN is the target of both following calls, so the delete
                // has to come last.
                string strEndPointArn = connector.CreateDeviceEndpoint("example-device-token", GCM_APP_ARN, "user-1");
                Console.WriteLine("Endpoint: " + strEndPointArn);
                Console.WriteLine("Push sent: " + connector.PushNotification(strEndPointArn, "Hello", SNSDevicePlatfrom.GCM, new { Message = "Hello from the example" }));
                Console.WriteLine("Endpoint deleted: " + connector.DeleteDeviceEndpoint(strEndPointArn));
            }

            new Mailer("127.0.0.1", 2525, false, "example@example.com", "secret", "Example").Send(new List<string> { "user@example.com" }, "Hello", "Hello from the example");
            // A fixed True is printed here, and this line runs only if Send did not throw.
            Console.WriteLine("E-mail sent: True");

            // One list object is shared by both SMS messages below.
            var numbers = new List<string> { "+38761000001" };
            Console.WriteLine("KAP SMS sent: " + new KapSmsSender("kap-user", "kap-password", "http://127.0.0.1/api/v3/sendsms/plain").SendSms(new KapMessage("Hello from the example", numbers, "Example", "text")));
            Console.WriteLine("Plivo SMS sent: " + new PlivoSmsSender("PLIVOAUTHID", "plivo-token", "http://127.0.0.1").SendSms(new PlivoMessage("Hello from the example", numbers, "sms", "Example")));
        }
    }
}
