/*
 * Keeps millisecond latency statistics for one completion type: the count, running mean, minimum,
 * maximum and a histogram of 50 ms buckets. OnCompletionLoad is the only writer. The properties
 * derive their values from that state each time they are read.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	[DebuggerDisplay("Type:{CompletionType}, Count:{Count}, Avg:{AverageTime}, Min:{MinTime}, Max:{MaxTime}")]
	public class CompletionTypeFeedbackData
	{
		public CompletionTypeFeedbackData(string completionType)
		{
			CompletionType = completionType;
			// These sentinels let the first sample replace both bounds; MinTime and MaxTime return
			// 0 while no sample exists rather than these values.
			minTime = long.MaxValue;
			maxTime = long.MinValue;
			buckets = new int[BucketCount + 1]; // Last bucket is for something that take more time than maxTime.
		}

		public string CompletionType { get; private set; }

		public int Count => (int)count;

		public int MinTime
		{
			get
			{
				if (count <= 0)
					return 0;

				return (int)minTime;
			}
		}

		public int MaxTime
		{
			get
			{
				if (count <= 0)
					return 0;

				return (int)maxTime;
			}
		}

		public int MedianTime
		{
			get
			{
				var median = 0;
				var half = buckets.Sum() / 2;
				var sum = 0;
				var fullSum = 0;
				// Picks the bucket that covers the middle sample. With one sample in bucket 0 and
				// two in bucket 2, half is 1 and bucket 2 matches, giving 2*50+25 = 125, which is
				// then clamped to MinTime..MaxTime. With no samples the clamp yields 0.
				for (int i = 0; i < buckets.Length; i++)
				{
					fullSum = sum + buckets[i];
					if (sum <= half && half < fullSum)
					{
						median = i;
						break;
					}

					sum = fullSum;
				}

				var medianTime = median * TimePerBucket + TimePerBucket / 2;
				medianTime = Math.Max(medianTime, MinTime);
				medianTime = Math.Min(medianTime, MaxTime);
				return medianTime;
			}
		}

		public int AverageTime => (int)averageTime;

		public string BucketsAsString
		{
			get
			{
				StringBuilder sb = new StringBuilder(80);
				sb.Append("[");
				// Writes buckets 0-19 (under 1000 ms) one by one, then a single total for every
				// later bucket, so the string always holds 21 numbers.
				for (int i = 0; i < ReportedBucketCount; i++)
				{
					sb.Append(buckets[i].ToString(CultureInfo.InvariantCulture));
					sb.Append(",");
				}

				int outOfRange = 0;
				for (int i = ReportedBucketCount; i < buckets.Length; i++)
				{
					outOfRange += buckets[i];
				}

				sb.Append(outOfRange.ToString(CultureInfo.InvariantCulture));
				sb.Append("]");
				return sb.ToString();
			}
		}

		public void OnCompletionLoad(int loadTime)
		{
			var addedLoadTime = Math.Max(loadTime, 0);
			var sum = count * averageTime + addedLoadTime;
			count++;
			averageTime = sum / count;
			minTime = Math.Min(minTime, addedLoadTime);
			maxTime = Math.Max(maxTime, addedLoadTime);

			// Example: 137 ms lands in bucket 2, while 7000 ms gives 140, which is capped to
			// overflow bucket 100.
			var pos = addedLoadTime / TimePerBucket;
			pos = Math.Min(pos, BucketCount);
			buckets[pos]++;
		}

		public const int MaxBucketTime = 5000; // 5 sec
		private const int BucketCount = 100;
		private const int ReportedBucketCount = 20;
		private const int TimePerBucket = MaxBucketTime / BucketCount;

		private long count;
		private long minTime;
		private long maxTime;
		private double averageTime;
		private int[] buckets;
	}
}
