/*
 * Declares read-write properties for an email address, user name, domain, a Uri, a flag, and a
 * password held both as SecureString and plain string.
 */
using System;
using System.Security;
namespace LandaLio.Authentication
{
    public interface IUserData
    {
        string EmailAddress { get; set; }
        string UserName { get; set; }
        SecureString Password { get; set; }
        string RawPassword { get; set; }
        Uri AutodiscoverUrl { get; set; }
        string Domain { get; set; }
        bool UseDefault { get; set; }
    }
}
