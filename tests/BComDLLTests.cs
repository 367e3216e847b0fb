using System;
using System.Data;
using System.IO;
using System.Text;

using DralaRex.BCom;
using DralaRex.DatabaseManager;
using DralaRex.ScaleManager;
using DralaRex.SequenceNumberManager;

using Xunit;

namespace DralaRex.BCom.Tests
{
    public class BComDLLTests
    {
        // TotalLength 10: the 15-byte header, two payload bytes, then the CRC-16/CCITT-FALSE of bytes 1 to 16, high byte first.
        private static readonly byte[] Frame = Convert.FromHexString("020A0001000302410504070609080AAABB1A8B");
        /// <summary>
        /// The tests copy this to a local before passing it by ref, so a replaced reference never
        /// reaches the field.
        /// </summary>
        private static readonly ScaleInfo Scale = new ScaleInfo { StoreID = 1, ScaleID = 2, ScaleType = "BCom/BPro" };

        private static ScaleDataForBCom Record(uint flowNr, int weight, int wflag)
        {
            return new ScaleDataForBCom
            {
                FlowNr = flowNr, PluNo = 42, ArticalNo = "20000000000171234", ArticalName = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcd",
                Price = 1500, SpecialPrice = 1250, Weight = weight, Amount = 1544, Wflag = wflag,
                Day = 13, Month = 12, Year = 26, Hour = 10, Minute = 20, Second = 30, Seller = 7, ScaleNo = 3, SellType = 1
            };
        }

        // Joins the classes as the host does, on a new database file in a new current folder.
        private static ProcessesScaleDataForBCom Start(out DBConnection connection)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // WriteCSV writes name + ".csv" relative to the current folder, and the test reads
            // BCom.csv from it.
            Directory.SetCurrentDirectory(folder);
            connection = new DBConnection(Path.Combine(folder, "bcom.db"), Path.Combine(AppContext.BaseDirectory, "tradeinfo_bcom.sql"));
            return new ProcessesScaleDataForBCom(new SequenceNumberGenerator(), new NewFormatDatabase(new NewFormatTableForBCom(connection)));
        }

        private static DataRowCollection Rows(DBConnection connection)
        {
            DataTable table = new DataTable();
            connection.GetDbDataAdapter("tradeinfo_bcom").Fill(table);
            return table.Rows;
        }

        [Fact]
        public void HeaderProcessesData_ReadsEveryFieldAndThePayload()
        {
            ScaleInfo scale = Scale;
            Assert.True(new ProcessesScaleHeaderForBCom().ProcessesData(Frame, ref scale, out IStruct dataStruct, out byte[] payload));
            ScaleHeaderForBCom header = (ScaleHeaderForBCom)dataStruct;
            Assert.Equal((2, 10, 1, 0x0203, 0x41, 0x0405, 0x0607, 0x0809, 0x0A),
                         (header.START, header.TotalLength, header.PageNum, header.Pagelength, header.Cmdrsp, header.Command, header.Control, header.Departno, header.Deviceno));
            Assert.Equal(Convert.FromHexString("AABB1A8B"), payload);
        }

        [Fact]
        public void ProcessesData_RejectsWrongCrcShortFrameAndShortRecord()
        {
            ScaleInfo scale = Scale;
            byte[] wrongCrc = (byte[])Frame.Clone();
            // Flips one bit of the CRC's high byte.
            wrongCrc[17] ^= 1;
            Assert.False(new ProcessesScaleHeaderForBCom().ProcessesData(wrongCrc, ref scale, out _, out _));
            // Drops the CRC's last byte.
            Assert.False(new ProcessesScaleHeaderForBCom().ProcessesData(Frame[..18], ref scale, out _, out _));
            // One byte short of the 144-byte record.
            Assert.False(new ProcessesScaleDataForBCom(null, null).ProcessesData(new byte[143], ref scale, out _, out _));
        }

        [Fact]
        public void HeaderSendData_WritesTheReplyHeader()
        {
            ScaleHeaderForBCom header = new ScaleHeaderForBCom { START = 2, PageNum = 1, Pagelength = 0x0203, Cmdrsp = 0x41, Command = 0x0405, Control = 0x0607, Departno = 0x0809, Deviceno = 0x0A };
            Assert.True(new ProcessesScaleHeaderForBCom().SendData(header, 5, out byte[] reply));
            // Length field 0x14 = 20, the 15 header bytes plus the 5 passed in; no CRC follows.
            Assert.Equal(Convert.FromHexString("02140001000302410504070609080A"), reply);
        }

        [Fact]
        public void DataProcessesData_ReadsTheRecordAndHandsBackTheRest()
        {
            byte[] data = new byte[147];
            // At 112, 0x10003 fills ScaleNo with 3 and SellType with 1; at 120, 0x0102 fills
            // PluType with 2 and PaperType with 1.
            foreach ((int offset, int value) in new[] { (0, 98309), (4, 42), (80, 1500), (84, 1250), (88, 1235), (92, 1544), (96, 1), (108, 7), (112, 0x10003), (116, 1), (120, 0x0102) })
            {
                BitConverter.GetBytes(value).CopyTo(data, offset);
            }
            Encoding.ASCII.GetBytes("2000000000017").CopyTo(data, 8);
            Encoding.Unicode.GetBytes("Apple").CopyTo(data, 24);
            new byte[] { 13, 12, 26, 10, 20, 30 }.CopyTo(data, 100);
            Encoding.ASCII.GetBytes("dummy".PadRight(20, ' ')).CopyTo(data, 124);
            new byte[] { 0xEE, 0xEF, 0xF0 }.CopyTo(data, 144);

            ScaleInfo scale = Scale;
            Assert.True(new ProcessesScaleDataForBCom(null, null).ProcessesData(data, ref scale, out IStruct dataStruct, out byte[] rest));
            ScaleDataForBCom record = (ScaleDataForBCom)dataStruct;
            // Trailing zero bytes are cut from ArticalNo and ArticalName, but Dummy1 keeps its
            // padding spaces.
            Assert.Equal((98309u, 42u, "2000000000017", "Apple", 1500, 1250, 1235, 1544, 1), (record.FlowNr, record.PluNo, record.ArticalNo, record.ArticalName, record.Price, record.SpecialPrice, record.Weight, record.Amount, record.Wflag));
            Assert.Equal((13, 12, 26, 10, 20, 30), (record.Day, record.Month, record.Year, record.Hour, record.Minute, record.Second));
            Assert.Equal((7, 3, 1, 2, 1, "dummy".PadRight(20, ' ')), (record.Seller, record.ScaleNo, record.SellType, record.PluType, record.PaperType, record.Dummy1));
            // Bytes past the 144-byte record come back as the rest.
            Assert.Equal(new byte[] { 0xEE, 0xEF, 0xF0 }, rest);
        }

        [Fact]
        public void DataSendData_AcknowledgesTheFlowNr()
        {
            Assert.True(new ProcessesScaleDataForBCom(null, null).SendData(Record(98309, 0, 0), 0, out byte[] ack));
            // FlowNr 98309 = 0x00018005, sent as 05 80 01 00, then 0x06.
            Assert.Equal(new byte[] { 0x05, 0x80, 0x01, 0x00, 0x06 }, ack);
        }

        [Fact]
        public void GenerateSequenceNumber_NumbersByPaperType()
        {
            SequenceNumberGenerator generator = new SequenceNumberGenerator();
            ProcessesScaleDataForBCom data = new ProcessesScaleDataForBCom(generator, null);
            Func<ulong, ulong, string> expected = (recNo, subRecNo) => generator.GenerateSequenceNumber(new SequenceNumberInfo
            {
                ScaleInfo = Scale, SellType = 1, DateTime = new DateTime(2026, 12, 13, 10, 20, 30), RecNo = recNo, SubRecNo = subRecNo
            });
            // With PaperType 0, FlowNr 98309 gives RecNo 3 and SubRecNo 5 (98309 = 3 * 32768 + 5);
            // PaperType 1 keeps FlowNr whole as RecNo with SubRecNo 0. Year 26 is read as 2026.
            ScaleDataForBCom record = Record(98309, 0, 0);

            Assert.Equal(expected(3, 5), data.GenerateSequenceNumber(record, Scale));
            Assert.Equal(expected(3, 5), data.GenerateSequenceNumber(record, Scale));
            record.PaperType = 1;
            Assert.Equal(expected(98309, 0), data.GenerateSequenceNumber(record, Scale));
        }

        [Fact]
        public void InsertData_StoresTheConvertedRowAndItsCsvLine()
        {
            ProcessesScaleDataForBCom data = Start(out DBConnection connection);
            string display = "";
            Assert.True(data.InsertData(new DataStruct { ScaleInfo = Scale, ScaleDataStruct = Record(1, 1235, 0) }, "seq1", Scale, ref display));
            // display is the CSV line with a trailing comma.
            Assert.Equal(display, File.ReadAllText("BCom.csv").TrimEnd() + ",");
            Assert.True(data.InsertData(new DataStruct { ScaleInfo = Scale, ScaleDataStruct = Record(2, 4, 1) }, "seq2", Scale, ref display));

            DataRowCollection rows = Rows(connection);
            // Read back from the database, so integers come as long. ArticalName is cut to 28
            // characters and ArticalNo to 13. Weight 1235 becomes 123, Price 1500 becomes 15.0,
            // SpecialPrice 1250 becomes 12.5 and Amount 1544 becomes 15.44.
            Assert.Equal(new object[] { "seq1", new DateTime(2026, 12, 13, 10, 20, 30), 1L, 2L, 3L, 42L, "ABCDEFGHIJKLMNOPQRSTUVWXYZab", "2000000000017", 123L, 0L, 0L, 12.5, 15.0, 15.44, 7L, 1L, 0L, 0L }, rows[0].ItemArray);
            // With Wflag 1 the Weight goes to c_quantity, c_weight is 0 and c_plu_type is 2.
            Assert.Equal((0L, 4L, 2L), (rows[1]["c_weight"], rows[1]["c_quantity"], rows[1]["c_plu_type"]));
        }

        [Fact]
        public void InsertData_StoresARepeatOnceAndRecoversFromAFailure()
        {
            ProcessesScaleDataForBCom data = Start(out DBConnection connection);
            DataStruct recvData = new DataStruct { ScaleInfo = Scale, ScaleDataStruct = Record(1, 1235, 0) };
            string display = "";
            Assert.True(data.InsertData(recvData, "seq1", Scale, ref display));
            // A repeated sequence number still returns true but adds no row.
            Assert.True(data.InsertData(recvData, "seq1", Scale, ref display));
            Assert.Single(Rows(connection));

            ScaleDataForBCom broken = Record(2, 0, 0);
            // A null name makes the insert fail with the exception message in display, yet the
            // connection stays open and the next insert succeeds.
            broken.ArticalName = null;
            Assert.False(data.InsertData(new DataStruct { ScaleInfo = Scale, ScaleDataStruct = broken }, "seq2", Scale, ref display));
            Assert.Equal(new NullReferenceException().Message, display);
            Assert.Equal(ConnectionState.Open, connection.State);
            Assert.True(data.InsertData(new DataStruct { ScaleInfo = Scale, ScaleDataStruct = Record(3, 0, 0) }, "seq3", Scale, ref display));
        }
    }
}
