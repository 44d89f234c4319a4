/*
 * Carries one bucket name, set in the constructor and changeable later.
 */
namespace Morph.DataDrivers.AmazonServices.Models;

public class Bucket
{
    public Bucket(string bucketName)
    {
        BucketName = bucketName;
    }

    public string BucketName { get; set; }
}
