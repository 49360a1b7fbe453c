/*
 * Keeps a running sum of the most recent count values.
 */
using System.Collections.Generic;

namespace SelreVel.Studies
{
	public class Summation
	{
		private int count;
		private Queue<double> queue;
		private double sum;

		public Summation(int count)
		{
			this.count = count;
			queue = new Queue<double>(count);
		}

		public bool HasValue
        {
            get
            {
                return queue.Count == count;
            }
        }

		public double Value
		{
			get
			{
				return sum;
			}
		}

		/// <summary>
		/// With a count of 3, adding 1, 2 and 3 gives 6 and HasValue turns true; adding 4 then
		/// drops the 1 and gives 9. A NaN keeps the sum NaN even after it leaves the window.
		/// </summary>
		public double Add(double value)
		{
			if(queue.Count == count)
			{
				sum -= queue.Dequeue();
			}

			queue.Enqueue(value);
			sum += value;
			return sum;
		}
	}
}
