using System.Threading.Tasks;
using Xunit;

public class AsyncSemaphoreTests
{
    /// <summary>
    /// The first wait takes the only slot at once, so the next two queue. Each Release then
    /// completes exactly the oldest pending wait.
    /// </summary>
    [Fact]
    public void WaitingCallersGetTheSlotFirstInFirstOut()
    {
        var semaphore = new AsyncSemaphore(1);
        Assert.True(semaphore.WaitAsync().IsCompleted);
        var first = semaphore.WaitAsync();
        var second = semaphore.WaitAsync();

        semaphore.Release();
        Assert.True(first.IsCompleted);
        Assert.False(second.IsCompleted);

        semaphore.Release();
        Assert.True(second.IsCompleted);
    }

    [Fact]
    public void ReleaseWithNoWaiterFreesASlot()
    {
        var semaphore = new AsyncSemaphore(0);
        semaphore.Release();

        Assert.True(semaphore.WaitAsync().IsCompleted);
        Assert.False(semaphore.WaitAsync().IsCompleted);
    }
}
