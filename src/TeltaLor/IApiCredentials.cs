/*
 * Credential contracts: a login name and password, extended with a company name by
 * ICompanyApiCredentials.
 */
namespace TeltaLor
{
    public interface IApiCredentials
    {

        string LoginName { get; set; }

        string Password { get; set; }

    }

    public interface ICompanyApiCredentials : IApiCredentials
    {

        string Company { get; set; }

    }
}
