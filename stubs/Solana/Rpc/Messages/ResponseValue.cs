// Stand-in for Solana.Unity.Rpc.Messages.ResponseValue and its context (Solana wallet SDK).
namespace Solana.Unity.Rpc.Messages
{
    public class ContextObj
    {
        public ulong Slot { get; set; }
    }

    public class ResponseValue<T>
    {
        public ContextObj Context { get; set; }
        public T Value { get; set; }
    }
}
