/*
 * Deserializes an S3 bucket listing's XML, collecting every Contents element into one array.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "ListBucketResult", Namespace = "http://s3.amazonaws.com/doc/2006-03-01/")]
public class ListBucketResult
{
  [XmlElement("Contents")]
  public BucketResultContent[] Contents;
  public string Prefix;
}
