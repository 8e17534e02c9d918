// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project.
namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// The customer a licence is issued to.
    /// </summary>
    public class LicenseCustomer
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// The product option a licence grants.
    /// </summary>
    public class LicenseProductOption
    {
        public int ProdOptionID { get; set; }
        public string OptionName { get; set; }
        public string CustomData { get; set; }
    }
}
