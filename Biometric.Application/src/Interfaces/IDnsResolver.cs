/*
 * Contract returning the machine's local IPv4 addresses as strings.
 */
namespace Biometric.Application.Interfaces
{
    public interface IDnsResolver
    {
        public string[] GetLocalIPv4AddressesAsString();
    }
}
