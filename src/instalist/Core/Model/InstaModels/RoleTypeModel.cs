/*
 * Maps RoleType values to lowercase role strings and back. ToString throws for values it does not
 * list, and returns "" for ShopifySeller and EtsySeller. TryToParse falls back to Buyer for any
 * unknown text, so "" parses to Buyer rather than to a shop seller role.
 */
using System;

namespace instalist.Core.Model.InstaModels
{
    public class RoleTypeModel
    {
        const string admin = "admin";
        const string buyer = "buyer";
        const string blogger = "blogger";
        const string lister = "lister";
        /// <summary>
        /// The string names differ from the enum names: Influencer is written as "blogger" and
        /// Seller as "lister".
        /// </summary>
        public static string ToString(RoleType roleType)
        {
            switch (roleType)
            {
                case RoleType.Admin:
                    return admin;
                case RoleType.Buyer:
                    return buyer;
                case RoleType.Influencer:
                    return blogger;
                case RoleType.Seller:
                    return lister;
                case RoleType.ShopifySeller:
                case RoleType.EtsySeller:
                    return "";
                default:
                    throw new ArgumentOutOfRangeException(nameof(roleType), roleType, null);
            }
        }
        public static RoleType TryToParse(string role)
        {
            // Lowercasing makes "ADMIN" parse as Admin; a null role throws here.
            role = role.ToLower();
            switch (role)
            {
                case admin:
                    return RoleType.Admin;
                case buyer:
                    return RoleType.Buyer;
                case blogger:
                    return RoleType.Influencer;
                case lister:
                    return RoleType.Seller;
                // No input string parses to ShopifySeller or EtsySeller.
                default: return RoleType.Buyer;
            }
        }
    }
}
