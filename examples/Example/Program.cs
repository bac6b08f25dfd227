using System;
using TALVINIX;

class Program
{
	static void Main(string[] args)
	{
		foreach (string e in args)
		{
			Console.WriteLine("{0} = {1}", e, Calculator.calcola(e).ToStringP());
		}
	}
}
