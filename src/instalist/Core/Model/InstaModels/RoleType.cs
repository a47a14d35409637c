/*
 * Six role values: admin, buyer, influencer and three seller kinds.
 */
namespace instalist.Core.Model.InstaModels
{
    public enum RoleType
    {
        Admin,
        Buyer,
        Influencer,
        Seller,
        ShopifySeller,
        EtsySeller
    }
}
