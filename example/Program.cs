using System;
using System.IO;

using DralaRex.DatabaseManager;
using DralaRex.ScaleManager;
using DralaRex.SequenceNumberManager;

namespace DralaRex.BCom.Example
{
    // Does the host program's part: joins the DLL's classes as the host does and runs each frame
    // file named on the command line through them, one line of output a file.
    public static class Program
    {
        public static void Main(string[] args)
        {
            DBConnection dbConnection = new DBConnection("bcom.db", Path.Combine(AppContext.BaseDirectory, "tradeinfo_bcom.sql"));
            ProcessesScaleHeaderForBCom headerProcessor = new ProcessesScaleHeaderForBCom();
            ProcessesScaleDataForBCom dataProcessor = new ProcessesScaleDataForBCom(new SequenceNumberGenerator(), new NewFormatDatabase(new NewFormatTableForBCom(dbConnection)));
            // ScaleType must equal the scale type of NewFormatTableForBCom, or the insert finds no
            // table and returns false.
            ScaleInfo scaleInfo = new ScaleInfo { StoreID = 1, ScaleID = 1, ScaleType = "BCom/BPro" };

            foreach (string file in args)
            {
                if (!headerProcessor.ProcessesData(File.ReadAllBytes(file), ref scaleInfo, out IStruct header, out byte[] payload))
                {
                    Console.WriteLine(file + ": header rejected");
                    continue;
                }
                // Bytes after the record are dropped, so each file gives at most one stored
                // record.
                if (!dataProcessor.ProcessesData(payload, ref scaleInfo, out IStruct record, out _))
                {
                    Console.WriteLine(file + ": record rejected");
                    continue;
                }

                // Numbered before the insert, which stores this number as the row's c_flow_no.
                string sequenceNumber = dataProcessor.GenerateSequenceNumber((IScaleDataStruct)record, scaleInfo);
                string display = "";
                bool stored = dataProcessor.InsertData(new DataStruct { ScaleInfo = scaleInfo, ScaleDataStruct = (IScaleDataStruct)record }, sequenceNumber, scaleInfo, ref display);
                string line = file + ": " + sequenceNumber + (stored ? " stored " : " not stored ") + display;
                if (stored)
                {
                    // The ack is built first because its length goes into the reply header: 5
                    // bytes give a length field of 20.
                    dataProcessor.SendData(record, 0, out byte[] ack);
                    headerProcessor.SendData(header, ack.Length, out byte[] reply);
                    line += " reply " + Convert.ToHexString(reply) + Convert.ToHexString(ack);
                }
                Console.WriteLine(line);
            }
        }
    }
}
