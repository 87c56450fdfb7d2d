using System;
using System.Collections.Generic;
using Graph3D.Screens;
using System.Threading.Tasks;
using xFunc.Maths;
using xFunc.Maths.Expressions;

namespace Graph3D
{
	/// <summary>
	/// Represents a mathematical function.
	/// </summary>
	public class Function
	{
		private string name;
		private string xFunction;
		private string yFunction;
		private string zFunction;
		private IMathExpression xFuncExp;
		private IMathExpression yFuncExp;
		private IMathExpression zFuncExp;
		private IMathExpression xFuncOriginExp;
		private IMathExpression yFuncOriginExp;
		private IMathExpression zFuncOriginExp;
		private ExpressionParameters expressionParams;
		private MathParameter paramU;
		private MathParameter paramV;
		private static MathParser parser;
		private AngleMeasurement angleMeasurement;

		/// <summary>
		/// Gets or sets the type of the Function.
		/// </summary>
		public Screens.FunctionType FnType { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Function"/> class.
		/// </summary>
		public Function ()
		{
			// initialize angle measurement
			this.angleMeasurement = AngleMeasurement.Radian;

			// initialize parameters
			paramU = new MathParameter ("u", 0);
			paramV = new MathParameter ("v", 0);

			// initialize parameter list
			expressionParams = new ExpressionParameters (angleMeasurement);

			// The parameters are registered by reference, so later assignments to paramU.Value and
			// paramV.Value are seen by every Calculate call on expressionParams without re-adding
			// them.
			expressionParams.Parameters.Add (paramU);
			expressionParams.Parameters.Add (paramV);
		}

		/// <summary>
		/// Generates a new sphere function
		/// </summary>
		/// <param name="fnRadius">Fn radius.</param>
		/// <param name="fnPhi">Fn phi.</param>
		/// <param name="fnTheta">Fn theta.</param>
		/// <param name="measurement">Measurement.</param>
		public static Function CreateSpherical (string fnRadius, string fnPhi, string fnTheta, AngleMeasurement measurement)
		{
			if (string.IsNullOrEmpty (fnRadius))
				throw new ArgumentNullException ("fnRadius");
			if (string.IsNullOrEmpty (fnPhi))
				throw new ArgumentNullException ("fnPhi");
			if (string.IsNullOrEmpty (fnTheta))
				throw new ArgumentNullException ("fnTheta");

			// Conversion happens before the strings are stored, so XFunction, YFunction and
			// ZFunction of a spherical function keep radius, phi and theta rather than x, y and z.
			fnRadius = ConvertToUV (fnRadius);
			fnPhi = ConvertToUV (fnPhi);
			fnTheta = ConvertToUV (fnTheta);

			var fn = new Function ();
			fn.FnType = Graph3D.Screens.FunctionType.Spherical;
			fn.AngleMeasurement = measurement;
			fn.xFunction = fnRadius;
			fn.yFunction = fnPhi;
			fn.zFunction = fnTheta;
			// Set after the AngleMeasurement property as well, so the parameter list follows the
			// measurement even when it equals the default Radian and the setter skips its change
			// handler.
			fn.expressionParams.AngleMeasurement = measurement;

			// This is a local parser; the static field stays untouched here, so X, Y and Z must
			// not rely on this call having set it.
			var parser = new MathParser ();
			// The three spherical components are built by string concatenation; the radius is
			// wrapped in parentheses so that a sum such as "1+u" multiplies as a whole, while
			// theta and phi already sit inside the sin/cos parentheses.
			fn.xFuncExp = parser.Parse ("(" + fnRadius + ")*sin(" + fnTheta + ")*cos(" + fnPhi + ")");
			fn.yFuncExp = parser.Parse ("(" + fnRadius + ")*sin(" + fnTheta + ")*sin(" + fnPhi + ")");
			fn.zFuncExp = parser.Parse ("(" + fnRadius + ")*cos(" + fnTheta + ")");

			return fn;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Graph3D.Function"/> class.
		/// </summary>
		/// <param name="fnX">Function for X-Axis.</param>
		/// <param name="fnY">Function for Y-Axis.</param>
		/// <param name="fnZ">Function for Z-Axis.</param>
		/// <param name="measurement">Measurement of angles.</param>
		public Function (string fnX, string fnY, string fnZ, AngleMeasurement measurement) : this ()
		{
			if (string.IsNullOrWhiteSpace (fnX))
				throw new ArgumentException ("fnX");
			if (string.IsNullOrWhiteSpace (fnY))
				throw new ArgumentException ("fnY");
			if (string.IsNullOrWhiteSpace (fnZ))
				throw new ArgumentException ("fnZ");

			this.FnType = Graph3D.Screens.FunctionType.Parametric;

			// set values
			this.angleMeasurement = measurement;
			// The parser is static and shared by all instances; each constructor replaces it, and
			// the lazy getters only create one when it is still null.
			parser = new MathParser ();

			// initialize function
			this.name = null;
			this.xFunction = ConvertToUV (fnX);
			this.yFunction = ConvertToUV (fnY);
			this.zFunction = ConvertToUV (fnZ);
			this.xFuncExp = parser.Parse (xFunction);
			this.yFuncExp = parser.Parse (yFunction);
			this.zFuncExp = parser.Parse (zFunction);

			// initialize parameter list
			this.expressionParams.AngleMeasurement = measurement;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Graph3D.Function"/> class.
		/// </summary>
		/// <param name="fnZ">Input function for Z-Axis.</param>
		/// <param name="measurement">Measurement of angles.</param>
		public Function (string fnZ, AngleMeasurement measurement) : this ()
		{
			parser = new MathParser ();

			if (string.IsNullOrWhiteSpace (fnZ))
				throw new ArgumentException ("fnZ");

			this.FnType = Graph3D.Screens.FunctionType.Cartesian;

			// set values
			this.angleMeasurement = measurement;

			// initialize function
			this.name = null;
			this.xFuncExp = null;
			this.xFunction = null;
			this.yFuncExp = null;
			this.yFunction = null;
			this.zFunction = ConvertToUV (fnZ);
			this.zFuncExp = parser.Parse (zFunction);

			// initialize parameter list
			this.expressionParams.AngleMeasurement = measurement;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Graph3D.Function"/> class.
		/// </summary>
		/// <param name="fnZ">Expression for the Z-Function.</param>
		/// <param name="measurement">Measurement.</param>
		public Function (IMathExpression fnZ, AngleMeasurement measurement) : this ()
		{
			parser = new MathParser ();

			// initialize function
			this.name = null;
			this.xFuncExp = null;
			this.xFunction = null;
			this.yFuncExp = null;
			this.yFunction = null;
			
			// The text form is kept so Equals, GetHashCode and Copy work on this instance; the π
			// symbol is written as Pi so that re-parsing the string on Copy can read it back.
			this.zFunction = fnZ.ToString ().Replace("π", "Pi");
			this.zFuncExp = fnZ;

			// set values
			this.angleMeasurement = measurement;

			// initialize parameter list
			this.expressionParams.AngleMeasurement = measurement;
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		/// <summary>
		/// Gets or sets the X-function.
		/// </summary>
		/// <value>The X function.</value>
		public string XFunction {
			get {
				return xFunction;
			}
			set {
				xFunction = value;
			}
		}

		/// <summary>
		/// Gets or sets the Y-function.
		/// </summary>
		/// <value>The Y function.</value>
		public string YFunction {
			get {
				return yFunction;
			}
			set {
				yFunction = value;
			}
		}

		/// <summary>
		/// Gets or sets the Z-function.
		/// </summary>
		/// <value>The Z function.</value>
		public string ZFunction {
			get {
				return zFunction;
			}
			set {
				zFunction = value;
			}
		}

		/// <summary>
		/// Gets or sets the angle measurement.
		/// </summary>
		/// <value>The angle measurement.</value>
		public AngleMeasurement AngleMeasurement {
			get {
				return angleMeasurement;
			}
			set {
				// The change handler runs only on a real change, keeping expressionParams in step
				// with this field.
				if (angleMeasurement != value) {
					angleMeasurement = value;
					OnAngleMeasurementChanged ();
				}
			}
		}

		private static string ConvertSphericalToX (string fnRadius, string fnPhi, string fnTheta)
		{
			return "(" + fnRadius + ")*sin(" + fnTheta + ")*cos(" + fnPhi + ")";
		}

		private static string ConvertSphericalToY (string fnRadius, string fnPhi, string fnTheta)
		{
			return "(" + fnRadius + ")*sin(" + fnTheta + ")*sin(" + fnPhi + ")";
		}

		private static string ConvertSphericalToZ (string fnRadius, string fnPhi, string fnTheta)
		{
			return "(" + fnRadius + ")*cos(" + fnTheta + ")";
		}

		/// <summary>
		/// Calculates the x for the given values.
		/// </summary>
		/// <returns>The x.</returns>
		/// <param name="u">U.</param>
		/// <param name="v">V.</param>
		public float X  (float u, float v)
		{
			if (xFunction == null)
				throw new System.InvalidOperationException ("Keine X-Funktion definiert");

			// Constructors normally parse eagerly, so this branch runs only after xFuncExp was
			// left null, for example when XmlSerializer loads it; for a spherical function it
			// rebuilds the combined radius/phi/theta expression instead of parsing the raw radius.
			if (this.xFuncExp == null) {
				if (this.FnType == FunctionType.Spherical)
					this.xFuncExp = parser.Parse (Function.ConvertSphericalToX (this.xFunction, this.yFunction, this.zFunction));
				else
					this.xFuncExp = parser.Parse (this.xFunction);
			}
			
			// The parameters are shared instance state and X is not locked, so concurrent calls on
			// the same instance can see each other's u and v.
			this.paramU.Value = u;
			this.paramV.Value = v;

			return (float)this.xFuncExp.Calculate (this.expressionParams);
		}

		/// <summary>
		/// Calculates the y for the given values.
		/// </summary>
		/// <returns>The y.</returns>
		/// <param name="u">U.</param>
		/// <param name="v">V.</param>
		public float Y (float u, float v)
		{
			if (yFunction == null)
				throw new System.InvalidOperationException ("Keine Y-Funktion definiert");

			if (this.yFuncExp == null) {
				if (this.FnType == FunctionType.Spherical)
					this.yFuncExp = parser.Parse (Function.ConvertSphericalToY (this.xFunction, this.yFunction, this.zFunction));
				else
					this.yFuncExp = parser.Parse (this.yFunction);
			}
			
			this.paramU.Value = u;
			this.paramV.Value = v;

			return (float)this.yFuncExp.Calculate (this.expressionParams);
		}

		/// <summary>
		/// Calculates z for the given values.
		/// </summary>
		/// <returns>The z.</returns>
		/// <param name="u">U.</param>
		/// <param name="v">V.</param>
		public float Z (float u, float v)
		{
			if (zFunction == null)
				throw new System.InvalidOperationException ("Keine Z-Funktion definiert");

			// Unlike Compute, this path sets the shared parameters outside the lock.
			this.paramU.Value = u;
			this.paramV.Value = v;
			
			return (float)this.GetZExpression ().Calculate (this.expressionParams);
		}
		
		/// <summary>
		/// Returns the Fn-Type.
		/// </summary>
		/// <returns>The fn type.</returns>
		public Screens.FunctionType GetFnType ()
		{
			return FnType;
		}

		/// <summary>
		/// Returns the X-Function as string.
		/// </summary>
		/// <returns>The x fn string.</returns>
		public string GetXFnString ()
		{
			string fn = null;
			// Cartesian functions have no X or Y text, so null is returned for them.
			if (GetFnType () != Graph3D.Screens.FunctionType.Cartesian) {
				fn = ConvertToUV (this.xFunction);
			}
			return fn;
		}

		/// <summary>
		/// Returns the Y-Function as string.
		/// </summary>
		/// <returns>The y fn string.</returns>
		public string GetYFnString ()
		{
			string fn = null;
			if (GetFnType () != Graph3D.Screens.FunctionType.Cartesian) {
				fn = ConvertToUV(this.yFunction);
			}
			return fn;
		}

		/// <summary>
		/// Returns the Z-Function as string.
		/// </summary>
		/// <returns>The z fn string.</returns>
		public string GetZFnString ()
		{
			string fn = null;
			if (GetFnType () != Graph3D.Screens.FunctionType.Cartesian) {
				fn = ConvertToUV (this.zFunction);
			} else {
				// Cartesian surfaces are shown to the user in x and y, while all other types are
				// shown in u and v.
				fn = ConvertToXY (this.zFunction);
			}
			return fn;
		}

		internal static string ConvertToXY (string function)
		{
			if (function != null) {
				function = function.Replace ("u", "x");
				function = function.Replace ("v", "y");
			}
			return function;
		}

		internal static string ConvertToUV (string function)
		{
			if (function != null) {
				// Plain text replacement hits every letter, not just variables, so any function
				// name containing x or y is rewritten too; ConvertToXY does the reverse for u and
				// v, so a round trip is not always the identity.
				function = function.Replace ("x", "u");
				function = function.Replace ("y", "v");
			}
			return function;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="Graph3D.Function"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="Graph3D.Function"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
		/// <see cref="Graph3D.Function"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals (object obj)
		{
			if (obj != null && obj is Function) {
				var fn = (Function)obj;
				// Only the three formula strings are compared; Name, FnType and the angle
				// measurement do not affect equality, so a spherical and a parametric function
				// with the same strings are equal.
				if (fn.ZFunction == this.ZFunction &&
					fn.YFunction == this.YFunction &&
				    fn.XFunction == this.XFunction)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="Graph3D.Function"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode ()
		{
			// Null parts count as empty so the hash matches Equals, which treats null strings as
			// equal to each other; note that the concatenation makes ("ab","","") and ("a","b","")
			// hash alike, which is allowed for a hash.
			string s = this.XFunction ?? string.Empty;
			s = s + (this.YFunction ?? string.Empty);
			s = s + (this.ZFunction ?? string.Empty);
			return s.GetHashCode ();
		}

		/// <summary>
		/// Determines whether the specified <see cref="Graph3D.Function"/> is empty.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="Graph3D.Function"/> is empty; otherwise, <c>false</c>.</returns>
		/// <param name="f">The <see cref="Graph3D.Function"/> object.</param>
		public static bool IsEmpty (Function f)
		{
			// A null reference counts as empty, so callers can test a possibly missing function
			// with the static form.
			return f == null || (string.IsNullOrEmpty (f.xFunction) && string.IsNullOrEmpty (f.yFunction) && string.IsNullOrEmpty (f.zFunction));
		}

		/// <summary>
		/// Determines whether this instance is empty.
		/// </summary>
		/// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
		public bool IsEmpty ()
		{
			return Function.IsEmpty (this);
		}

		/// <summary>
		/// A perfect function.
		/// </summary>
		/// <value>The sphere.</value>
		public static Function Sphere {
			get {
				// Radius 3 with phi = u and theta = v; for u in 0..2π and v in 0..π this covers a
				// full sphere of radius 3.
				var fn = Function.CreateSpherical ("3", "u", "v", AngleMeasurement.Radian);
				fn.Name = "Sphere";
				return fn;
			}
		}

		/// <summary>
		/// A perfect function.
		/// </summary>
		/// <value>The DNA.</value>
		public static Function DNA {
			get {
				return new Function ("cos(u)*sin(v)*3", "sin(u)*sin(v)*3", "u", AngleMeasurement.Radian) { Name = "DNA" };
			}
		}

		/// <summary>
		/// A perfect function.
		/// </summary>
		/// <value>The my favorite.</value>
		public static Function MyFavorite {
			get {
				return new Function ("cos(u)*sin(v)*3", "sin(u)*sin(v)*3", "u*v^(-1)", AngleMeasurement.Radian) { Name = "My Favorite" };
			}
		}

		/// <summary>
		/// A perfect function.
		/// </summary>
		/// <value>The damped osc.</value>
		public static Function DampedOsc {
			get {
				return new Function ("sin(2*Pi*x)*e^(-0.5*x)/5", AngleMeasurement.Radian) { Name = "Damped Oscillation" };
			}
		}

		/// <value>The beautiful.</value>
		public static Function Beautiful {
			get {
				return new Function ("sin(2*Pi*x)*e^(-0.5*x*cos(y))", AngleMeasurement.Radian) { Name = "Beautiful" };
			}
		}

		/// <value>The spectacular.</value>
		public static Function Spectacular {
			get {
				return new Function ("sin(x)*cos(y)*cos(y^2)", AngleMeasurement.Radian) { Name = "Spectacular" };
			}
		}

		/// <value>The sample1.</value>
		public static Function Sample1 {
			get { return new Function ("(x/2)^2-(y/2)^2", AngleMeasurement.Radian) { Name = "(x/2)^2-(y/2)^2" }; }
		}

		/// <value>The sample2.</value>
		public static Function Sample2 {
			get { return new Function ("1.5^(4-x^2)*sin(y)", AngleMeasurement.Radian) { Name = "1.5^(4-x^2)*sin(y)" }; }
		}

		/// <value>The sin X plus cos Y.</value>
		public static Function SinXPlusCosY {
			get { return new Function ("sin(x)+cos(y)", AngleMeasurement.Radian) { Name = "sin(x)+cos(y)" }; }
		}

		/// <value>The plane.</value>
		public static Function Plane {
			get { return new Function ("x+y", AngleMeasurement.Radian) { Name = "plane" }; }
		}

		/// <value>The sample4.</value>
		public static Function Sample4 {
			get { return new Function ("sin(abs(x)+abs(y))", AngleMeasurement.Radian) { Name = "sin(abs(x)+abs(y))" }; }
		}

		/// <value>The sample5.</value>
		public static Function Sample5 {
			get { return new Function ("cos(x^2+y^2)", AngleMeasurement.Radian) { Name = "cos(x^2+y^2)" }; }
		}

		/// <value>The sample6.</value>
		public static Function Sample6 {
			get { return new Function ("sin(sqrt(x^2+y^2))", AngleMeasurement.Radian) { Name = "sin(sqrt(x^2+y^2))" }; }
		}

		/// <value>The sample7.</value>
		public static Function Sample7 {
			get { return new Function ("tanh(sin(x)/cos(y))", AngleMeasurement.Radian) { Name = "tanh(sin(x)/cos(y))" }; }
		}

		/// <summary>
		/// Copy this instance.
		/// </summary>
		public Function Copy ()
		{
			switch (this.FnType) {
			case Graph3D.Screens.FunctionType.Cartesian:
				// Copy goes back through the constructors, so the stored strings are parsed again
				// and the copy gets its own parameter objects.
				return new Function (ZFunction, AngleMeasurement) { Name = Name };
			case Graph3D.Screens.FunctionType.Parametric:
				return new Function (XFunction, YFunction, ZFunction, AngleMeasurement) { Name = Name };
			case Graph3D.Screens.FunctionType.Spherical:
				// XFunction, YFunction and ZFunction hold radius, phi and theta here, which is the
				// argument order CreateSpherical expects.
				var fn = Function.CreateSpherical (XFunction, YFunction, ZFunction, AngleMeasurement);
				fn.Name = Name;
				return fn;
			default:
				throw new NotSupportedException ();
			}
		}

		/// <summary>
		/// Determines whether this <see cref="Graph3D.Function"/> has any variables.
		/// </summary>
		/// <returns><c>true</c> if this instance has variables; otherwise, <c>false</c>.</returns>
		public bool HasVariables ()
		{
			// Only the z expression is inspected, so for parametric or spherical functions
			// variables in x or y alone are not detected.
			return MathParser.HasVar (zFuncExp, new Variable ("u")) ||
				MathParser.HasVar (zFuncExp, new Variable ("v"));
		}

		/// <summary>
		/// Computes the Z-Value for the saved x and y values.
		/// </summary>
		public double Compute ()
		{
			// Locks on the instance so a value computed from the shared parameters is not mixed
			// with parameters written by a concurrent Compute(x, y).
			lock (this) {
				return GetZExpression ().Calculate (this.expressionParams);
			}
		}

		/// <summary>
		/// Computes the z value for the specified parameters x and y.
		/// </summary>
		/// <param name="x">The x value.</param>
		/// <param name="y">The y value.</param>
		/// <returns>z.</returns>
		public double Compute (double x, double y)
		{
			lock (this) {
				// Writes through the parameter collection by name; u carries x and v carries y
				// because all stored formulas were converted to u and v.
				expressionParams.Parameters ["u"] = x;
				expressionParams.Parameters ["v"] = y;
				return GetZExpression ().Calculate (this.expressionParams);
			}
		}

		/// <summary>
		/// Computes all z values within the specified region.
		/// </summary>
		/// <returns>Array of all calculated Z values.</returns>
		/// <param name="fromX">Start X.</param>
		/// <param name="toX">To X.</param>
		/// <param name="stepX">Step X.</param>
		/// <param name="fromY">Start Y.</param>
		/// <param name="toY">To Y.</param>
		/// <param name="stepY">Step Y.</param>
		public double[] ComputeRange (double fromX, double toX, double stepX,
		                              double fromY, double toY, double stepY)
		{
			// exchange x values if necessary (toX needs to be >= fromX)
			if (fromX > toX) {
				Helper.Swap (ref fromX, ref toX);
			}
			// exchange y values if necessary (toY needs to be >= fromY)
			if (fromY > toY) {
				Helper.Swap (ref fromY, ref toY);
			}
			var list = new List<double> ();

			// only take positive steps
			if (stepY > 0 && stepX > 0)
				for (double y = fromY; y <= toY; y += stepY)
					for (double x = fromX; x <= toX; x += stepX)
						list.Add (this.Compute (x, y));

			return list.ToArray ();
		}

		/// <summary>
		/// Computes all z values within the specified region.
		/// </summary>
		/// <returns>Array of all calculated Z values.</returns>
		/// <param name="fromX">Start X.</param>
		/// <param name="toX">To X.</param>
		/// <param name="stepX">Step X.</param>
		/// <param name="fromY">Start Y.</param>
		/// <param name="toY">To Y.</param>
		/// <param name="stepY">Step Y.</param>
		public Task<double[]> ComputeRangeAsync (double fromX, double toX, double stepX,
			double fromY, double toY, double stepY)
		{
			// The range is computed on a thread-pool thread; each point still takes the instance
			// lock, so parallel calls on the same function serialize per point but can interleave
			// between points.
			return Task.Factory.StartNew (() => {
				return ComputeRange (fromX, toX, stepX, fromY, toY, stepY);
			});
		}

		/// <summary>
		/// Gets the Z-Expression.
		/// </summary>
		/// <returns>The Z expression.</returns>
		public IMathExpression GetZExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			if (zFuncExp == null) {
				// For spherical functions the z component is cos(theta) times the radius, built
				// from the stored radius, phi and theta strings.
				if (this.FnType == FunctionType.Spherical)
					this.zFuncExp = parser.Parse (Function.ConvertSphericalToZ (xFunction, yFunction, zFunction));
				else
					this.zFuncExp = parser.Parse (zFunction);
			}
			return zFuncExp;
		}

		/// <summary>
		/// Gets the X origin expression.
		/// </summary>
		/// <returns>The X origin expression.</returns>
		public IMathExpression GetXOriginExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			// The origin expressions parse the stored strings directly, so for spherical functions
			// they give radius, phi and theta themselves rather than the Cartesian coordinates.
			if (xFuncOriginExp == null)
				xFuncOriginExp = parser.Parse (xFunction);
			return xFuncOriginExp;
		}

		/// <summary>
		/// Gets the Y origin expression.
		/// </summary>
		/// <returns>The Y origin expression.</returns>
		public IMathExpression GetYOriginExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			if (yFuncOriginExp == null)
				yFuncOriginExp = parser.Parse (yFunction);
			return yFuncOriginExp;
		}

		/// <summary>
		/// Gets the Z origin expression.
		/// </summary>
		/// <returns>The Z origin expression.</returns>
		public IMathExpression GetZOriginExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			if (zFuncOriginExp == null)
				zFuncOriginExp = parser.Parse (zFunction);
			return zFuncOriginExp;
		}

		/// <summary>
		/// Gets the Y Expression.
		/// </summary>
		/// <returns>The Y expression.</returns>
		public IMathExpression GetYExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			if (yFuncExp == null)
				yFuncExp = parser.Parse (yFunction);
			return yFuncExp;
		}

		/// <summary>
		/// Gets the X Expression.
		/// </summary>
		/// <returns>The X expression.</returns>
		public IMathExpression GetXExpression ()
		{
			if (parser == null)
				parser = new MathParser ();
			if (xFuncExp == null)
				xFuncExp = parser.Parse (xFunction);
			return xFuncExp;
		}

		private void OnAngleMeasurementChanged ()
		{
			// Keeps evaluation in step with the property; without it, trigonometric functions
			// would still use the old angle unit.
			this.expressionParams.AngleMeasurement = AngleMeasurement;
		}
	}
}
