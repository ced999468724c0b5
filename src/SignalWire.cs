/*
 * Static SignalUtil helpers take a signal user and a name for registering a callback or pushing a
 * signal; both bodies are empty, as is SignalWire.
 */
using Constant;
using Soldanex;

public static class SignalUtil
{
    public static void RegisterCallback(
        ISignalIn user,
        string name,
        System.Action callback
    )
    {
    }

    public static void PushSignal(
        ISignalOut user,
        string name 
    )
    {
    }
}

public class SignalWire
{
}
