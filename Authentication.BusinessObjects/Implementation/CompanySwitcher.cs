namespace Authentication.BusinessObjects.Implementation
{
    public class CompanySwitcher
    {
        public CompanyContact CurrentCompany { get; set; }
        public CompanyContact CompanyToSwitch { get; set; }
    }

    /// <summary>
    /// A company and the user's contact in it.
    /// </summary>
    public class CompanyContact
    {
        public string CompanyReference { get; set; }
        public string ContactReference { get; set; }
    }
}
