/*
 * XML shape of the KapSystem reply: a results root holding result elements, each with a status, a
 * message id and a destination.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalbeVel.SMS.KAP.Models
{
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "results")]
    public class KapSmsResponse
    {
        /// <summary>
        /// With XmlElement on the list there is no wrapper element, so each result tag sits
        /// directly under results.
        /// </summary>
        [XmlElement(ElementName = "result")]
        public List<Result> Results { get; set; }
    }

    public class Result
    {
        [XmlElement(ElementName = "status")]
        public string Status { get; set; }
        [XmlElement(ElementName = "messageid")]
        public string MessageId { get; set; }
        [XmlElement(ElementName = "destination")]
        public string Destination { get; set; }
    }
}
