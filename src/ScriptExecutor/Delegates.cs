/*
 * Declares the callback types used by the script executor. Only KeyStateReader takes and returns a
 * value, a byte in each case.
 */
namespace ScriptExecutor
{
    public delegate byte KeyStateReader(byte nVirtKey);

    public delegate void KeyListUpdateHandler();

    public delegate void SetCheckedHandler();

    public delegate void ClearCheckedHandler();

    public delegate void UncheckHandler();

    public delegate void AppendLineHandler();
}
