using System;

namespace TALVINIX
{
	/// <summary>
	/// The four state words of one random sequence; Calculator.random advances them in place.
	/// </summary>
	public class CalculatorContext
	{
		public UInt64 z1, z2, z3, z4;

		public CalculatorContext(UInt64 z1, UInt64 z2, UInt64 z3, UInt64 z4)
		{
			this.z1 = z1;
			this.z2 = z2;
			this.z3 = z3;
			this.z4 = z4;
		}
	}
}
