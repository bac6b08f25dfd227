/*
 * Pins the expression evaluator's behaviour by example: arithmetic, comparisons, functions, set
 * membership and the seeded random generator.
 */
using TALVINIX;
using Xunit;

public class CalculatorTests
{
	[Fact]
	public void Arithmetic()
	{
		Assert.Equal(14, Calculator.calcola("2 + 3*4"));
		Assert.Equal(1, Calculator.calcola("5-3-1"));
		Assert.Equal(2, Calculator.calcola("8/2/2"));
		Assert.Equal(-2.5, Calculator.calcola("-5/2"));
		// A comma is read as a decimal point, so 1,5 is 1.5 and the sum is 3.
		Assert.Equal(3, Calculator.calcola("1,5+1.5"));
		// Division by zero yields 0 rather than an error, as does an empty expression.
		Assert.Equal(0, Calculator.calcola("7/0"));
		Assert.Equal(0, Calculator.calcola(""));
		Assert.Equal(-6, Calculator.calcola("2 * -3"));
		Assert.Equal(7, Calculator.calcola("5-(-2)"));
		Assert.Equal(200, Calculator.calcola("1E+5*2E-3"));
	}

	[Fact]
	public void ComparisonsAndLogic()
	{
		// A true comparison gives -1 and a false one 0. The doubled operators compare text
		// ignoring case, so A==a is true and B!!b is false.
		Assert.Equal(0, Calculator.calcola("3>=5"));
		Assert.Equal(-1, Calculator.calcola("3<=3"));
		Assert.Equal(0, Calculator.calcola("3<>3"));
		Assert.Equal(-1, Calculator.calcola("3!=4"));
		Assert.Equal(-1, Calculator.calcola("2<3&4>3"));
		Assert.Equal(-1, Calculator.calcola("1=2|3=3"));
		Assert.Equal(-1, Calculator.calcola("A==a"));
		Assert.Equal(0, Calculator.calcola("B!!b"));
		Assert.Equal(-1, Calculator.calcola("b>>a"));
		Assert.Equal(-1, Calculator.calcola("a<<b"));
		// ^& and ^| work bitwise: 110 and 011 give 010 = 2, or 111 = 7.
		Assert.Equal(2, Calculator.calcola("6^&3"));
		Assert.Equal(7, Calculator.calcola("6^|3"));
		// Powers group from the right: 2^(3^2) = 2^9 = 512, not (2^3)^2 = 64.
		Assert.Equal(512, Calculator.calcola("2^^3^^2"));
	}

	[Fact]
	public void FunctionsAndGroups()
	{
		Assert.Equal(4, Calculator.calcola("SQR(16)"));
		Assert.Equal(5, Calculator.calcola("abs(-5)"));
		// Trigonometric functions work in degrees: SIN(30) is 0.5 and ACS(0.5) is 60.
		Assert.Equal(0.5, Calculator.calcola("SIN(30)"), 6);
		Assert.Equal(0.5, Calculator.calcola("CSD(60)"), 6);
		Assert.Equal(45, Calculator.calcola("ATN(TAN(45))"), 4);
		Assert.Equal(60, Calculator.calcola("ACS(0.5)"), 4);
		Assert.Equal(-1, Calculator.calcola("SGN(-3)"));
		Assert.Equal(3.25, Calculator.calcola("INT(3.7)+FRC(0.25)"));
		// NOT(0) gives 1, not the -1 of a true comparison.
		Assert.Equal(1, Calculator.calcola("NOT(0)"));
		Assert.Equal(13, Calculator.calcola("2*((1+2)+(4))-1"));
		// Unclosed parentheses are closed at the end: 1+(2*(3+4)) = 15.
		Assert.Equal(15, Calculator.calcola("1+(2*(3+4"));
		Assert.Equal(1, Calculator.calcola("(1/100000000000000000)*100000000000000000"), 9);
	}

	[Fact]
	public void SetMembership()
	{
		// Membership ignores case, gives 1 rather than -1, separates items with ';' and allows
		// dots in items.
		Assert.Equal(1, Calculator.calcola("ab[X;AB;C]"));
		Assert.Equal(0, Calculator.calcola("Q[X;Y]"));
		Assert.Equal(2, Calculator.calcola("X.1[X.1]+K[K]"));
	}

	[Fact]
	public void RandomNumbers()
	{
		CalculatorContext ctx = new CalculatorContext(43435, 12332, 14676057, 54354333);
		ulong a = Calculator.random(ctx), b = Calculator.random(ctx);
		Assert.NotEqual(a, b);
		// A fresh context with the same seed repeats the first value, and RND(3) gives a whole
		// number from 0 to 3.
		Assert.Equal(a, Calculator.random(new CalculatorContext(43435, 12332, 14676057, 54354333)));
		double r = Calculator.calcola("RND(3)");
		Assert.InRange(r, 0, 3);
		Assert.Equal(r, System.Math.Truncate(r));
	}
}
