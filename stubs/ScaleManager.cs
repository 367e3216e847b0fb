// Stand-in for the host program's scale manager types: the host is not in this repository.
namespace DralaRex.ScaleManager
{
    public class ScaleInfo
    {
        public int StoreID;
        public int ScaleID;
        public string ScaleType;
    }

    public interface IStruct
    {
    }

    public interface IScaleDataStruct : IStruct
    {
    }

    public class DataStruct : IStruct
    {
        public ScaleInfo ScaleInfo;
        public IScaleDataStruct ScaleDataStruct;
    }
}

namespace DralaRex.ScaleManager.ProcessesData.ScaleHeader
{
    public abstract class AbstractProcessesScaleHeader
    {
        protected string _scaleType;

        public abstract bool ProcessesData(byte[] data, ref ScaleInfo scaleInfo, out IStruct dataStruct, out byte[] outdata);

        public abstract bool SendData(IStruct dataStruct, int dataLength, out byte[] outdata);
    }
}

namespace DralaRex.ScaleManager.ProcessesData.ScaleData
{
    using DralaRex.DatabaseManager;
    using DralaRex.SequenceNumberManager;

    public abstract class AbstractProcessesScaleData
    {
        protected string _scaleType;
        protected IGenerateSequenceNumber _sequenceNumberManager;
        protected IDatabase _databaseManager;

        protected AbstractProcessesScaleData(IGenerateSequenceNumber sequenceNumberManager, IDatabase databaseManager)
        {
            this._sequenceNumberManager = sequenceNumberManager;
            this._databaseManager = databaseManager;
        }

        public abstract bool ProcessesData(byte[] data, ref ScaleInfo scaleInfo, out IStruct dataStruct, out byte[] outdata);

        public abstract bool SendData(IStruct dataStruct, int dataLength, out byte[] outdata);

        public abstract string GenerateSequenceNumber(IScaleDataStruct scaleData, ScaleInfo scaleInfo);

        public abstract bool InsertData(IStruct recvData, string sequenceNumber, ScaleInfo scaleInfo, ref string display);
    }
}
