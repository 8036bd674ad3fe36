// Stands in for Plugin.StoreReview: asking the store to show its review prompt prints the request.
using System;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        Task RequestReview();
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new PrintingStoreReview();

        class PrintingStoreReview : IStoreReview
        {
            public Task RequestReview()
            {
                Console.WriteLine("[store review] review prompt requested");
                return Task.CompletedTask;
            }
        }
    }
}
