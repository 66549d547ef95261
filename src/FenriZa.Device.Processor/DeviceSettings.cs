/*
 * Holds the device's connection and identity settings, stored through a column-based settings base
 * class, with the default constructor pointing at a fixed config file. AddColumns declares each
 * column with its type and a value. AssignProperties copies loaded columns into the properties,
 * and AssignColumnsToSave copies them back for saving. Each override calls its base version first,
 * so the inherited columns are kept.
 */
using FenriZa.Common.Settings;
using Solnotec.Core.Communication.Interfaces;

namespace FenriZa.Device.Processor
{
    public class DeviceSettings : LogFileSettings, IClientSettings
    {
        public DeviceSettings() :
            this("C:\\FenriZa\\Device Application\\Config\\DeviceConfig.xml")
        {
        }

        public DeviceSettings(string filename) :
            base("DeviceConfig", filename)
        {
        }

        public string HostName { get; set; }
        public int Port { get; set; }
        public string DeviceType { get; set; }
        public string DeviceId { get; set; }
        public string LicenceCode { get; set; }
        public string Version { get; set; }
        
        /// <summary>
        /// Column names and types here must match those in AssignProperties and
        /// AssignColumnsToSave; Port, for example, is int in all three.
        /// </summary>
        protected override void AddColumns()
        {
            base.AddColumns();
            AddColumn("HostName", typeof(string), "127.0.0.1");
            AddColumn("Port", typeof(int), 18181);
            AddColumn("DeviceId", typeof(string), "LabelPrinters");
            AddColumn("DeviceType", typeof(string), "DeviceApp");
            AddColumn("LicenceCode", typeof(string), "1234567890");
            AddColumn("Version", typeof(string), "1.0.0.0");
        }

        protected override void AssignProperties()
        {
            base.AssignProperties();
            HostName = RetrieveColumn<string>("HostName");
            Port = RetrieveColumn<int>("Port");
            DeviceId = RetrieveColumn<string>("DeviceId");
            DeviceType = RetrieveColumn<string>("DeviceType");
            LicenceCode = RetrieveColumn<string>("LicenceCode");
            Version = RetrieveColumn<string>("Version");
        }

        protected override void AssignColumnsToSave()
        {
            base.AssignColumnsToSave();
            AssignColumn("HostName", HostName);
            AssignColumn("Port", Port);
            AssignColumn("DeviceId", DeviceId);
            AssignColumn("DeviceType", DeviceType);
            AssignColumn("LicenceCode", LicenceCode);
            AssignColumn("Version", Version);
        }

        /// <summary>
        /// As an explicit implementation, this Save is reachable only through IClientSettings, and
        /// it forwards to the base save.
        /// </summary>
        void IClientSettings.Save()
        {
            base.Save();
        }
    }
}
