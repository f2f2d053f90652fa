/*
 * Six kinds of object, from Subscriber to Searchspace, in a fixed declaration order.
 */
namespace Calranex.UnityConnectionSetup
{
    public enum UnityObjectType
    {
        Subscriber,
        SystemContact,
        DistributionList,
        Partition,
        Location,
        Searchspace
    }
}
