/*
 * Reduces a pair of integers to lowest terms by dividing both by a greatest common divisor found
 * through repeated subtraction; for example 4 and 6 give 2 and 3.
 */
using UnityEngine;

namespace Brilarex.Utils.Math
{
	public class MathUtils
	{
		public MathUtils ()
		{
		}





		public static bool GetRatio(int a, int b, out int lowest_a, out int lowest_b)
		{
			int gcd = MathUtils.CalculateGCD( a, b );
			

			// A divisor of zero comes back when both inputs are zero. The outputs are then zeroed
			// and false is returned, which avoids dividing by zero.
			if( gcd == 0 )
			{
				lowest_b = lowest_a = 0;

				return false;
			}


			lowest_a = a / gcd;
			lowest_b = b / gcd;

			return true;
		}

		public static int GCD(int a, int b)
		{
			return MathUtils.CalculateGCD( a, b );
		}

		/// <summary>
		/// Subtracts the smaller value from the larger until one of them is zero, then returns the
		/// other. For 12 and 18 the pairs go (12,6), (6,6), (6,0), and it returns 6.
		/// </summary>
		static int CalculateGCD(int a, int b)
		{
			while( (a != 0) && (b != 0) )
			{
				if( a > b )
				{
					a -= b;
				}
				else
				{
					b -= a;
				}
			}

			if( a == 0 )
			{
				return b;
			}

			return a;
		}
	}
}
