/*
 * Lists 25 user attribute field choices, numbered 0 to 24 without gaps. Each has an
 * EnumDescription Name holding a readable label that may contain spaces, hyphens, slashes or dots.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     UserDefinedAliasAdvancedFieldType
    /// </summary>
    public enum UserDefinedAliasAdvancedFieldType
    {
        /// <summary>
        /// FirstName is 0 and LastName is 2 here, as in UserDefinedAliasSimpleFieldType, but 1 is
        /// Initials here and MiddleName there. A cast between the two enums keeps 0 and 2 but
        /// changes what 1 means.
        /// </summary>
        [EnumDescription(Name = "First Name", Description = "")]
        FirstName = 0,

        [EnumDescription(Name = "Initials", Description = "")]
        Initials = 1,

        [EnumDescription(Name = "Last Name", Description = "")]
        LastName = 2,

        [EnumDescription(Name = "Display Name", Description = "")]
        DisplayName = 3,

        /// <summary>
        /// This member is named Description and labeled "Description", while the attribute's own
        /// Description property stays empty; the two only share a word.
        /// </summary>
        [EnumDescription(Name = "Description", Description = "")]
        Description = 4,

        [EnumDescription(Name = "Office", Description = "")]
        Office = 5,

        /// <summary>
        /// The telephone fields are not contiguous: Work is 6, while Home, Pager, Mobile, Fax and
        /// IP Phone run from 15 to 19. A range test on 15 to 19 therefore leaves out the work
        /// number.
        /// </summary>
        [EnumDescription(Name = "Telephone Number - Work", Description = "")]
        TelephoneNumberWork = 6,

        [EnumDescription(Name = "Email", Description = "")]
        Email = 7,

        [EnumDescription(Name = "Web Page", Description = "")]
        WebPage = 8,

        [EnumDescription(Name = "Street", Description = "")]
        Street = 9,

        /// <summary>
        /// PoBox is labeled "P.O. Box", which has punctuation the identifier lacks, so its
        /// ToString() text cannot stand in for the label.
        /// </summary>
        [EnumDescription(Name = "P.O. Box", Description = "")]
        PoBox = 10,

        [EnumDescription(Name = "City", Description = "")]
        City = 11,

        [EnumDescription(Name = "State / Province", Description = "")]
        StateProvince = 12,

        [EnumDescription(Name = "Zip / Postal Code", Description = "")]
        ZipPostalCode = 13,

        [EnumDescription(Name = "Country / Region", Description = "")]
        CountryRegion = 14,

        [EnumDescription(Name = "Telephone Number - Home", Description = "")]
        TelephoneNumberHome = 15,

        [EnumDescription(Name = "Telephone Number - Pager", Description = "")]
        TelephoneNumberPager = 16,

        [EnumDescription(Name = "Telephone Number - Mobile", Description = "")]
        TelephoneNumberMobile = 17,

        [EnumDescription(Name = "Telephone Number - Fax", Description = "")]
        TelephoneNumberFax = 18,

        [EnumDescription(Name = "Telephone Number - IP Phone", Description = "")]
        TelephoneNumberIpPhone = 19,

        [EnumDescription(Name = "Notes", Description = "")]
        Notes = 20,

        [EnumDescription(Name = "Title", Description = "")]
        Title = 21,

        [EnumDescription(Name = "Department", Description = "")]
        Department = 22,

        [EnumDescription(Name = "Company", Description = "")]
        Company = 23,

        [EnumDescription(Name = "User Principal Name", Description = "")]
        UserPrincipalName = 24
    }
}
