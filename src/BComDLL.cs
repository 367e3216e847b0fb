/*
 * Carries a BCom/BPro scale transaction from raw bytes to a database row.
 * ProcessesScaleHeaderForBCom checks a frame's length and CRC, splits off a 15-byte header, and
 * can build that header for replies. ProcessesScaleDataForBCom decodes a 144-byte sale record,
 * builds its acknowledgement and sequence number, and passes it to a database manager.
 * NewFormatTableForBCom writes a decoded record as one row of the tradeinfo_bcom table, keyed by
 * sequence number. All three classes tag themselves with the same lowercase scale type
 * "bcom/bpro".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using DralaRex.Utility;
using DralaRex.DatabaseManager;
using DralaRex.ScaleManager;
using DralaRex.ScaleManager.ProcessesData.ScaleData;
using DralaRex.ScaleManager.ProcessesData.ScaleHeader;
using DralaRex.SequenceNumberManager;

using MT.Framework.LogManager;

namespace DralaRex.BCom
{
    /// <summary>
    /// Writes decoded BCom sale records into the tradeinfo_bcom table through a data adapter for
    /// that table, then confirms each write and exports it to CSV.
    /// </summary>
    public class NewFormatTableForBCom : AbstractNewFormatTable
    {
        public NewFormatTableForBCom(IDBConnection dbConnection)
            : base(dbConnection)
        {
            this._tableName = "TradeInfo_BCom".ToLower();
            this._scaleType = "BCom/BPro".ToLower();
            this._dbConnection = dbConnection;
            // The adapter is fetched last because GetDbDataAdapter reads _tableName and
            // _dbConnection, so both must already be set; if it comes back null, every InsertData
            // call returns false.
            this._dbDataAdapter = GetDbDataAdapter();
        }

        /// <summary>
        /// Returns true when a row for sequenceNumber exists afterwards, whether just written or
        /// already present. Returns false when there is no adapter, the update fails, the row is
        /// missing after the update, or any exception occurs; display then carries a reason or the
        /// inserted parameter values.
        /// </summary>
        override public bool InsertData(IStruct recvData, string sequenceNumber, ref string display)
        {
            if (this._dbDataAdapter == null)
            {
                return false;
            }

            try
            {
                // A flow number already in the table counts as success, so a re-sent record is not
                // inserted twice.
                if (this._dbConnection.RepeatCheck(this._tableName, "c_flow_no", sequenceNumber))
                {
                    return true;
                }

                // The typed table supplies the row's column schema; Update later sends only the
                // newly added row as an insert, since that is the only row in Added state.
                NewFormatDataSet.TradeInfo_bComDataTable tradeInfo = new NewFormatDataSet.TradeInfo_bComDataTable();
                _dbDataAdapter.Fill(0, 0, tradeInfo);
                NewFormatDataSet.TradeInfo_bComRow row = tradeInfo.NewTradeInfo_bComRow();
                DataStruct receivedData = (DataStruct)recvData;
                ScaleInfo tmpScaleInfo = receivedData.ScaleInfo;
                ScaleDataForBCom scaleData = (ScaleDataForBCom)receivedData.ScaleDataStruct;

                row.c_flow_no = sequenceNumber;
                row.c_date_time = MTUtility.GetDateTime(scaleData.Year, scaleData.Month, scaleData.Day, scaleData.Hour, scaleData.Minute, scaleData.Second);
                row.c_store_no = tmpScaleInfo.StoreID;
                row.c_scale_no_OnPC = tmpScaleInfo.ScaleID;
                row.c_scale_no_OnScale = scaleData.ScaleNo;
                row.c_plu_no = (int)scaleData.PluNo;
                // Name and article number are cut to 28 and 13 characters, the widths of the
                // UTF-16 name field and the 13-byte number field that ProcessesScaleDataForBCom
                // decodes.
                row.c_article_name = scaleData.ArticalName.Length > 28 ? scaleData.ArticalName.Substring(0, 28) : scaleData.ArticalName;
                row.c_article_no = scaleData.ArticalNo.Length > 13 ? scaleData.ArticalNo.Substring(0, 13) : scaleData.ArticalNo;
                // Wflag selects the sale kind. With 0 the item is weighed: weight is divided by 10
                // and plu type is 0. With 1 the Weight field is stored as a count and plu type is
                // 2. Any other value leaves weight and quantity at zero.
                if (scaleData.Wflag == 0)
                {
                    row.c_weight = scaleData.Weight / 10;
                    row.c_quantity = 0;
                    row.c_plu_type = 0;
                }
                else if (scaleData.Wflag == 1)
                {
                    row.c_weight = 0;
                    row.c_quantity = scaleData.Weight;
                    row.c_plu_type = 2;
                }
                else
                {

                    row.c_weight = 0;
                    row.c_quantity = 0;
                    row.c_plu_type = 0;

                }

                // Prices arrive as integers in the smallest unit and are scaled by the configured
                // decimal places; for example, with DecimalPlaces 2 an Amount of 1250 becomes
                // 12.5. SpecialPrice becomes the unit price and Price the old price.
                row.c_unit_price = scaleData.SpecialPrice / Math.Pow(10, ApplicationSettings.Instance.AppSettings.DecimalPlaces);
                row.c_old_price = scaleData.Price / Math.Pow(10, ApplicationSettings.Instance.AppSettings.DecimalPlaces);
                row.c_total_price = scaleData.Amount / Math.Pow(10, ApplicationSettings.Instance.AppSettings.DecimalPlaces);
                row.c_operator_no = scaleData.Seller;
                row.c_sell_type = scaleData.SellType;
                row.c_paper_type = scaleData.PaperType;
                row.c_flag = 0;

                tradeInfo.AddTradeInfo_bComRow(row);
                MTLogger.WriteLog("Start Insert DB：" + sequenceNumber, LogLevel.DEBUG);

                // Zero affected rows means the insert did not happen; display then holds the
                // insert command's parameter values, comma-separated, for the caller and the error
                // log.
                if (this._dbDataAdapter.Update(tradeInfo) <= 0)
                {
                    
                    display = "";

                    foreach (DbParameter savepara in this._dbDataAdapter.InsertCommand.Parameters)
                    {
                        display += Convert.ToString(savepara.Value) + ",";
                    }

                    MTLogger.WriteLog("Error " + _dbDataAdapter.InsertCommand.CommandText, LogLevel.ERROR);
                    MTLogger.WriteLog("Error " + display, LogLevel.ERROR);
                    MTLogger.WriteLog("End Insert DB Fail：" + sequenceNumber, LogLevel.DEBUG);
                    return false;
                }
                else
                {
                    MTLogger.WriteLog("End Insert DB Success：" + sequenceNumber, LogLevel.DEBUG);
                }

                // The row is read back by flow number to confirm it was stored before it is
                // exported to CSV; if it is missing, this is logged as fatal and reported as a
                // failure.
                if (this._dbConnection.RepeatCheck(this._tableName, "c_flow_no", sequenceNumber))
                {

                    display = "";

                    foreach (DbParameter savepara in this._dbDataAdapter.InsertCommand.Parameters)
                    {
                        display += Convert.ToString(savepara.Value) + ",";
                    }
                    
                    base.WriteCSV("BCom", this._dbDataAdapter.InsertCommand);
                    return true;
                }
                else
                {
                    display = "select SequenceNumber Error " + sequenceNumber;
                    MTLogger.WriteLog("Error " + display, LogLevel.FATAL);
                    
                    return false;
                }
            }
            catch (Exception tmpEx)
            {
                display = tmpEx.Message;
                MTLogger.WriteLog(tmpEx.Message, tmpEx, LogLevel.DEBUG);
                // Any exception marks the connection closed and reopens it, so the next call
                // starts on a fresh connection; the current record is still reported as failed.
                this._dbConnection.State = ConnectionState.Closed;
                this._dbConnection.ConnectionClose();
                MTLogger.WriteLog("Connection ReOpening", LogLevel.DEBUG);
                this._dbConnection.ConnectionOpen();
                MTLogger.WriteLog("Connection ReOpened", LogLevel.DEBUG);
                return false;
            }

        
        }
        protected override DbDataAdapter GetDbDataAdapter()
        {
            return this._dbConnection.GetDbDataAdapter(this._tableName);
        }

    }

    /// <summary>
    /// Validates an incoming BCom frame and splits it into a 15-byte header and the bytes after it,
    /// and also builds the 15-byte header used for replies.
    /// </summary>
    public class ProcessesScaleHeaderForBCom : AbstractProcessesScaleHeader
    {
        public ProcessesScaleHeaderForBCom()
            : base()
        {
            this._scaleType = "BCom/BPro".ToLower();
        }
        public override bool ProcessesData(byte[] data, ref ScaleInfo scaleInfo, out IStruct dataStruct, out byte[] outdata)
        {
            try
            {
                // At least three bytes are needed before the two-byte total length at offset 1 can
                // be read.
                if (data.Length < 1 + 2)
                {
                    dataStruct = null;
                    outdata = null;
                    return false;
                }

                #region 資料驗證


                // BitConverter reads in the machine's byte order. The frame must hold at least
                // TotalLength + 9 bytes, or it is rejected.
                ushort dataTotalLength = BitConverter.ToUInt16(data, 1);

                //資料長度不符
                if (data.Length < dataTotalLength + 9)
                {
                    dataStruct = null;
                    outdata = null;
                    return false;
                }
                // The CRC covers every byte except the first and the last two. For example, with
                // TotalLength 150 and a 159-byte frame, bytes 1 to 156 are checked, and the CRC
                // sits at 157 (temp[1], the high byte on a little-endian machine) and at 158 (the
                // low byte).
                byte[] crcdata = new byte[data.Length-3];
                for(int index = 0; index < crcdata.Length; index++)
                    crcdata[index] = data[index+1] ;
                
                ushort crc16 = MTUtility.CalcCRC16(crcdata, crcdata.Length);
                byte[] temp = BitConverter.GetBytes(crc16);

                if ((temp[0] != data[dataTotalLength + 8]) || (temp[1] != data[dataTotalLength + 7]))
                {
                    dataStruct = null;
                    outdata = null;
                    return false;
                }

                #endregion

                #region 資料擷取

                // Header layout: start byte at 0, total length at 1, page number at 3, page length
                // at 5, command/response byte at 7, command at 8, control at 10, department at 12,
                // and device byte at 14.
                ScaleHeaderForBCom tmpdataStruct = new ScaleHeaderForBCom();
                tmpdataStruct.START = data[0];
                tmpdataStruct.TotalLength = dataTotalLength;
                tmpdataStruct.PageNum = BitConverter.ToUInt16(data, 3);
                tmpdataStruct.Pagelength = BitConverter.ToUInt16(data, 5);
                tmpdataStruct.Cmdrsp = data[7];
                tmpdataStruct.Command = BitConverter.ToUInt16(data, 8);
                tmpdataStruct.Control = BitConverter.ToUInt16(data, 10);
                tmpdataStruct.Departno = BitConverter.ToUInt16(data, 12);
                tmpdataStruct.Deviceno = data[14];

                // Everything from offset 15 onward, including the trailing CRC bytes, is handed
                // back in outdata.
                outdata = new byte[data.Length - 15];
                for (int index = 0; index < outdata.Length; index++)
                    outdata[index] = data[index + 15];

                #endregion

                dataStruct = tmpdataStruct;
                return true;
            }
            catch (Exception)
            {

                // A frame too short for the reads above throws here and is reported as invalid.
                dataStruct = null;
                outdata = null;
                return false;

            }
        }
        /// <summary>
        /// Writes only the 15 header bytes, in the same layout ProcessesData reads, and adds no
        /// CRC. The length field is dataLength + 15, cast to ushort, so the sum must stay within
        /// 65535 or it wraps.
        /// </summary>
        public override bool SendData(IStruct dataStruct, int dataLength, out byte[] outdata)
        {

            ScaleHeaderForBCom sendData = (ScaleHeaderForBCom)dataStruct;

            outdata = new byte[15];

            //STX
            outdata[0] = sendData.START;
            //總長度 = 要回傳的資料 + Data結構的長度
            BitConverter.GetBytes((ushort)(dataLength + 15)).CopyTo(outdata, 1);
            //其他
            BitConverter.GetBytes(sendData.PageNum).CopyTo(outdata, 3);
            BitConverter.GetBytes(sendData.Pagelength).CopyTo(outdata, 5);
            outdata[7] = sendData.Cmdrsp;
            BitConverter.GetBytes(sendData.Command).CopyTo(outdata, 8);
            BitConverter.GetBytes(sendData.Control).CopyTo(outdata, 10);
            BitConverter.GetBytes(sendData.Departno).CopyTo(outdata, 12);
            outdata[14] = sendData.Deviceno;

            return true;
        }
    }

    /// <summary>
    /// Decodes the 144-byte BCom sale record, answers it with an acknowledgement, derives its
    /// sequence number and hands it to the database manager.
    /// </summary>
    public class ProcessesScaleDataForBCom : AbstractProcessesScaleData
    {
        public ProcessesScaleDataForBCom(IGenerateSequenceNumber sequenceNumberManager, IDatabase databaseManager)
            : base(sequenceNumberManager, databaseManager)
        {
            this._scaleType = "BCom/BPro".ToLower();
        }

         public override bool ProcessesData(byte[] data, ref ScaleInfo scaleInfo, out IStruct dataStruct, out byte[] outdata)
        {
            try
            {
                
                #region 資料驗證
                // Only three bytes are checked here; a record shorter than 144 bytes throws while
                // it is being read and ends in the catch, returning false.
                if (data.Length < 1 + 2)
                {
                    dataStruct = null;
                    outdata = null;
                    return false;
                }
                #endregion
                
                #region 資料擷取
                ScaleDataForBCom tmpdataStruct = new ScaleDataForBCom();
                // Record layout: flow number and PLU as four-byte values at 0 and 4, a 13-byte
                // article number at 8, and a 56-byte UTF-16 name at 24. Price, special price,
                // weight, amount and weight flag are 32-bit values from 80 to 99. Day, month,
                // year, hour, minute and second are bytes from 100. Seller, scale number and sell
                // type at 108, 112 and 116 keep only their low 16 bits.
                tmpdataStruct.FlowNr = BitConverter.ToUInt32(data,0);
                tmpdataStruct.PluNo=BitConverter.ToUInt32(data, 4);
                tmpdataStruct.ArticalNo = Encoding.Default.GetString(data, 8, 13);
                tmpdataStruct.ArticalName =Encoding.Unicode.GetString(data, 24, 56);
                // The name is cut at its first NUL padding character; a name whose first character
                // is NUL gives index 0 and is left as read.
                if (tmpdataStruct.ArticalName.IndexOf('\0')>0)
                {
                    tmpdataStruct.ArticalName = tmpdataStruct.ArticalName.Substring(0, tmpdataStruct.ArticalName.IndexOf('\0'));
                }
                tmpdataStruct.Price = BitConverter.ToInt32(data, 80);
                tmpdataStruct.SpecialPrice = BitConverter.ToInt32(data, 84);
                tmpdataStruct.Weight = BitConverter.ToInt32(data, 88);
                tmpdataStruct.Amount =BitConverter.ToInt32(data, 92);
                tmpdataStruct.Wflag = BitConverter.ToInt32(data, 96);
                tmpdataStruct.Day = data[100];
                tmpdataStruct.Month = data[101];
                tmpdataStruct.Year = data[102];
                tmpdataStruct.Hour = data[103];
                tmpdataStruct.Minute = data[104];
                tmpdataStruct.Second = data[105];
                tmpdataStruct.Seller =(ushort)BitConverter.ToInt32(data, 108);
                tmpdataStruct.ScaleNo = (ushort)BitConverter.ToInt32(data, 112);
                tmpdataStruct.SellType = (ushort)BitConverter.ToInt32(data, 116);
                tmpdataStruct.PluType = data[120];
                tmpdataStruct.PaperType = data[121];
                tmpdataStruct.Dummy1 = Encoding.Default.GetString(data, 124, 20);  
             
                // Bytes beyond the 144-byte record are returned in outdata.
                outdata =new byte[data.Length-144];
                for (int index = 0; index < outdata.Length; index++)
                    outdata[index] = data[index + 144];
                #endregion

                dataStruct = tmpdataStruct;
                return true;
            }
            catch (Exception)
            {

                dataStruct = null;
                outdata = null;
                return false;

            }
           
        }
         /// <summary>
         /// The acknowledgement is the four flow number bytes followed by the ASCII ACK byte 0x06;
         /// dataLength is not used.
         /// </summary>
         public override bool SendData(IStruct dataStruct, int dataLength, out byte[] outdata)
         {
                ScaleDataForBCom sendData = (ScaleDataForBCom)dataStruct;
                outdata = new byte[5];
                
                BitConverter.GetBytes(sendData.FlowNr).CopyTo(outdata, 0);
                outdata[4] = 0x06;

                return true;
         }
         public override string GenerateSequenceNumber(IScaleDataStruct scaleData, ScaleInfo scaleInfo)
         {
             SequenceNumberInfo sequenceNumberInfo = new SequenceNumberInfo();
             ScaleDataForBCom tmpdata=(ScaleDataForBCom)scaleData;

             sequenceNumberInfo.ScaleInfo = scaleInfo;
             sequenceNumberInfo.SellType = tmpdata.SellType;
             sequenceNumberInfo.DateTime = MTUtility.GetDateTime(tmpdata.Year, tmpdata.Month, tmpdata.Day,
                                                    tmpdata.Hour, tmpdata.Minute, tmpdata.Second);
             // With PaperType 1, the whole flow number is the record number. Otherwise the flow
             // number is split: for example, FlowNr 0x18005 (98309) gives RecNo 3 from the bits
             // above bit 14 and SubRecNo 5 from the low nine bits.
             if (tmpdata.PaperType == 0x01)
             {
                 sequenceNumberInfo.RecNo = tmpdata.FlowNr;
                 sequenceNumberInfo.SubRecNo = 0;
             }
             else
             {
                  sequenceNumberInfo.RecNo = tmpdata.FlowNr >> 15;
                 sequenceNumberInfo.SubRecNo = tmpdata.FlowNr & 0x1FF;
             }

             return _sequenceNumberManager.GenerateSequenceNumber(sequenceNumberInfo);
             
         }


         /// <summary>
         /// Passes the record on with the scale type lowercased, matching the lowercase _scaleType
         /// strings these classes set.
         /// </summary>
         public override bool InsertData(IStruct recvData, string sequenceNumber, ScaleInfo scaleInfo, ref string display)
         {
             
             return _databaseManager.InsertData(recvData, sequenceNumber, scaleInfo.ScaleType.ToLower(), ref display);
         }

     }
}
