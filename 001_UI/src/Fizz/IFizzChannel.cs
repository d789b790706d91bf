namespace Fizz
{
    /// <summary>
    /// A chat room as the channel repository keeps it: known by its channel Id.
    /// </summary>
    public interface IFizzChannel
    {
        string Id { get; }
    }
}
