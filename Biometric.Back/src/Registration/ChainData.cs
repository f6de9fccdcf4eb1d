namespace Biometric.Back.Registration
{
    /// <summary>
    /// What registering this server into a chain needs: this POS server, its organisation name, its
    /// POS credentials and the chain's biometric login.
    /// </summary>
    public class ChainData
    {
        public string ServerAddressReg { get; set; }
        public int PortReg { get; set; }
        public string OrgNameReg { get; set; }
        public string LoginIikoReg { get; set; }
        public string PasIikoReg { get; set; }
        public string LoginReg { get; set; }
        public string PasReg { get; set; }
        public string Company { get; set; }
    }
}
