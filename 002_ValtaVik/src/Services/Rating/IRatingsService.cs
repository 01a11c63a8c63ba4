/*
 * Exposes a reactive flag for showing a rating prompt and an async review request.
 */
using System.Threading.Tasks;
using Reactive.Bindings;

namespace ValtaVik.Services.Rating
{
    public interface IRatingsService
    {
        IReadOnlyReactiveProperty<bool> ShowRating { get; }
        Task RequestReview();
    }
}
