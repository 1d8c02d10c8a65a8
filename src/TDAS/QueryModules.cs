/*
 * Sends "S" and parses the reply into one entry per module across five parallel lists: index,
 * serial number, download status, input power and firmware version. ProcessData rebuilds all the
 * lists from scratch, so entry i of each list describes the same module. The array getters trigger
 * parsing when the list they check is null and return copies made by ToArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class QueryModulesCommandString : CommandString
    {
        #region overrides
        protected override string _CommandString { get { return "S"; } }

        protected override string _CommandDescription
        {
            get { return "QueryModules - S"; }
        }
        #endregion
    }

    public class QueryModules : CommandBase
    {
        List<string> _serialNumbers = null;
        List<int> _moduleIndices = null;
        List<string> _firmwareVersions = null;
        List<DownloadStatus> _downloadData = new List<DownloadStatus>();
        List<double> _modulePowers = new List<double>();
        public string[] SerialNumbers { get { if (_serialNumbers == null) { ProcessData(); } return _serialNumbers.ToArray(); } }
        public int[] ModuleIndices { get { if (_moduleIndices == null) { ProcessData(); } return _moduleIndices.ToArray(); } }
        public string[] FirmwareVersions { get { if (_firmwareVersions == null) { ProcessData(); } return _firmwareVersions.ToArray(); } }

        public DownloadStatus[] DownloadData { get { if (_downloadData == null) { ProcessData(); } return _downloadData.ToArray(); } }

        public double[] ModuleInputPowers { get { if (_downloadData == null) { ProcessData(); } return _modulePowers.ToArray(); } }

        public enum DownloadStatus
        {
            NO_DATA = 0,
            DATA_ALREADY_DOWNLOADED = 1,
            DATA_NOT_DOWNLOADED = 2
        }
        public QueryModules(ICommunication sock)
            : base(sock)
        {
            this.baseCommand = new TDASCommandPacketBase(new QueryModulesCommandString());
        }
        public QueryModules(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            this.baseCommand = new TDASCommandPacketBase(new QueryModulesCommandString());
        }

        protected override void ProcessData()
        {
            // The base call extracts the reply text into _responseData. It throws
            // InvalidOperationException when that text starts with "err", before any list is
            // touched.
            base.ProcessData();
            // Fresh lists on every call keep a second parse from appending duplicates to the
            // first.
            _firmwareVersions = new List<string>();
            _serialNumbers = new List<string>();
            _moduleIndices = new List<int>();
            _downloadData = new List<DownloadStatus>();
            _modulePowers = new List<double>();
            if (_responseData == null || _responseData.Length < 1)
                return;

            // Records are separated by single spaces. A record such as "0,SN1,Y,12.5,V1" has
            // exactly five comma-separated fields. Any record with another count is skipped,
            // including the empty strings left by repeated spaces.
            foreach (string s in ResponseData.Split(' '))
            {
                string[] tokens = s.Split(',');
                if (tokens.Length == 5)
                {
                    // int.Parse throws FormatException on a bad index, leaving the lists filled
                    // only up to the previous record.
                    _moduleIndices.Add(int.Parse(tokens[0]));
                    _serialNumbers.Add(tokens[1]);
                    // Y maps to DATA_ALREADY_DOWNLOADED, N to NO_DATA and D to
                    // DATA_NOT_DOWNLOADED. The match is case-sensitive. Any other flag throws
                    // InvalidCastException after this record's index and serial have already been
                    // added.
                    switch (tokens[2])
                    {
                        case "Y":
                            _downloadData.Add(DownloadStatus.DATA_ALREADY_DOWNLOADED);
                            break;
                        case "N":
                            _downloadData.Add(DownloadStatus.NO_DATA);
                            break;
                        case "D":
                            _downloadData.Add(DownloadStatus.DATA_NOT_DOWNLOADED);
                            break;
                        default:
                            throw new InvalidCastException("invalid download status " + tokens[2]);

                    }
                    double power;
                    // A power that cannot be parsed is stored as 0.0, which keeps the lists
                    // index-aligned. The rack writes a '.' decimal point whatever the culture.
                    if (double.TryParse(tokens[3], CultureInfo.InvariantCulture, out power))
                    {
                        _modulePowers.Add(power);
                    }
                    else
                    {
                        _modulePowers.Add(0.0d);
                    }
                    // The firmware field is stored exactly as received, with no trimming.
                    _firmwareVersions.Add(tokens[4]);

                }


            }
        }
    }
}
