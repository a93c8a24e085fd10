namespace ZentaTec
{
    /// <summary>
    /// Marks a type that the Messenger can route.
    /// </summary>
    public interface IMessage
    {
    }
}
