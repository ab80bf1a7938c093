/// <summary>
/// One &lt;Contents&gt; entry of a bucket listing (ListBucketResult); nothing reads its fields.
/// </summary>
public class BucketResultContent
{
}
