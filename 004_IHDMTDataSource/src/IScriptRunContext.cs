namespace IHDMTDataSource
{
    /// <summary>
    /// The calls a user script makes through UserScript.Api4i. The host that runs the scripts hands
    /// its implementation in.
    /// </summary>
    public interface IScriptRunContext
    {
        bool ReadTagDigital(string name);

        double ReadTagReal(string name);

        void WriteTagDigitalWithContextTimestamp(string name, bool value);

        void WriteTagDigitalWithCurrentTimestamp(string name, bool value);

        void WriteTagRealWithContextTimestamp(string name, double value);

        void WriteTagRealWithCurrentTimestamp(string name, double value);
    }
}
