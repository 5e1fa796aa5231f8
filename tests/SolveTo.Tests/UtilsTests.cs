/*
 * Checks that ErrorHandler sorts the ad network's error codes into four classes, that
 * SendingAttempt keeps a queue of requests per id, and that AdContentManager hands out distinct
 * internal ids.
 */
using System.Linq;
using SolveTo.Utils;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>How the SDK handles the ad network's error codes, queues requests to resend and hands out ids.</summary>
	public class UtilsTests
	{
		[Fact]
		public void ErrorHandlerPutsEachCodeInItsClass()
		{
			// Codes 0 to 29 are each tested against every class, so only the listed codes may
			// match and all others fall in none.
			int[] codes = Enumerable.Range(0, 30).ToArray();
			Assert.Equal(new[] { 4 }, codes.Where(ErrorHandler.HandleByNewSession));
			Assert.Equal(new[] { 8, 12 }, codes.Where(ErrorHandler.HandleByResending));
			Assert.Equal(new[] { 11, 16, 19 }, codes.Where(ErrorHandler.HandleByNewContent));
			Assert.Equal(new[] { 13, 17, 18 }, codes.Where(ErrorHandler.HandleByDontTrack));
		}

		[Fact]
		public void SendingAttemptKeepsAQueuePerId()
		{
			SendingAttempt attempts = new SendingAttempt();
			attempts.EnqueueRequest(1, "first", 0);
			attempts.EnqueueRequest(1, "second", 1);
			attempts.EnqueueRequest(2, "other", 0);
			// Count() is 2 for three requests, so it counts ids with something queued, not
			// requests.
			Assert.Equal((2, 2, 1), (attempts.Count(), attempts.Count(1), attempts.Count(2)));

			Assert.Equal("first", attempts.DequeueRequest(1).sendData);
			SendingAttempt.SendingData data = attempts.DequeueRequest(1);
			Assert.Equal(("second", 1), (data.sendData, data.attempt));
			Assert.Equal((1, 0), (attempts.Count(), attempts.Count(1)));
			// Once an id's queue is empty it no longer counts and dequeuing gives null.
			Assert.Null(attempts.DequeueRequest(1));

			attempts.EnqueueRequest(3, "third", 0);
			attempts.Clear(2);
			// Clear with an id empties only that id's queue.
			Assert.Equal((1, 0, 1), (attempts.Count(), attempts.Count(2), attempts.Count(3)));
			attempts.Clear();
			Assert.Equal(0, attempts.Count());
		}

		[Fact]
		public void EachInternalIdIsHandedOutOnce()
		{
			// Two calls in a row must give different ids.
			Assert.NotEqual(AdContentManager.GetInternalId(), AdContentManager.GetInternalId());
		}
	}
}
