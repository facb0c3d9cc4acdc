/*
 * Fits curves to points that are fed in one at a time. FitBaseClass sets the protocol: Reset
 * clears the running state, AddPoint adds one point, SetData does both for whole arrays, and Coeff
 * and FitValue read the result. LinearFit and PowerLawFit keep running sums and solve the
 * least-squares equations when a result is requested; PowerLawFit works on log10 values, while
 * ProportionalFit averages the y/x ratios. Points that a subclass rejects are not counted in
 * NumPoints.
 */
using System;

namespace ScienceKit {
    // base class that defines the abstract fit methods.
    // don't create objects of this class (it's abstract), instead create one of its
    // derived classes, i.e. LinearFit, ProportionalFit, PowerLawFit

    public abstract class FitBaseClass {
        /// <summary>
        /// Point count kept up to date by each subclass's Reset and AddPoint.
        /// </summary>
        protected int numPoints;
        protected double[] pointArrayX;
        protected double[] pointArrayY;
        protected int maxPoints;

        public int NumPoints {
            get {
                return numPoints;
            }
        }

        public abstract void Reset();
        public abstract void AddPoint(double x, double y);
        /// <summary>
        /// Reset runs first so that earlier points do not mix in; the loop follows x.Length, so y
        /// must be at least as long, and any extra y entries are ignored.
        /// </summary>
        public virtual void SetData(double[] x, double[] y) {
            int tempnumPoints;
            Reset();
            tempnumPoints = x.Length;
            for (int i = 0; i < tempnumPoints; i++) {
                AddPoint(x[i], y[i]);
            }
        }
        /// <summary>
        /// Same as the double overload; each float is widened to double for AddPoint.
        /// </summary>
        public virtual void SetData(float[] x, float[] y) {
            int tempnumPoints;
            Reset();
            tempnumPoints = x.Length;
            for (int i = 0; i < tempnumPoints; i++) {
                AddPoint(x[i], y[i]);
            }
        }
        public abstract double Coeff(int Parameter);
        public abstract double FitValue(double x);
    }

    // derived class for linear fit

    public class LinearFit : FitBaseClass {
        /// <summary>
        /// Running sums of x, x squared, y and x*y; these are all the solver needs, so the points
        /// themselves are not stored.
        /// </summary>
        double sx;
        double sxx;
        double sy;
        double sxy;
        /// <summary>
        /// While false, the accessors call Solve before returning offset or slope.
        /// </summary>
        bool done;
        double offset;
        double slope;

        public LinearFit() {
            Reset();
        }

        public override void Reset() {
            sx = sxx = sy = sxy = 0.0;
            numPoints = 0;
            done = false;
        }

        public override void AddPoint(double x, double y) {
            sx += x;
            sxx += x * x;
            sy += y;
            sxy += x * y;
            numPoints++;
            done = false;
        }

        /// <summary>
        /// Closed-form least squares for y = offset + slope*x. Example: (0,1),(1,3),(2,5) gives
        /// n=3, sx=3, sxx=5, sy=9, sxy=13, delta=6, offset=(45-39)/6=1, slope=(39-27)/6=2.
        /// </summary>
        private void Solve() {
            double delta = numPoints * sxx - sx * sx;
            // A zero delta also covers the case of no points; both coefficients become 0, so
            // FitValue then returns 0.
            if (delta == 0.0) {  // all points at same X
                offset = 0.0;
                slope = 0.0;
                return;
            }
            offset = (sxx * sy - sx * sxy) / delta;
            slope = (numPoints * sxy - sx * sy) / delta;
        }

        public double Offset {
            get {
                if (!done) Solve();
                return offset;
            }
        }

        public double Slope {
            get {
                if (!done) Solve();
                return slope;
            }
        }

        /// <summary>
        /// 0 selects the offset; any other value returns the slope.
        /// </summary>
        public override double Coeff(int Exponent) {
            if (Exponent == 0) return Offset;          // constant
            else return Slope;                         // linear coeff
        }

        public double InverseFitValue(double y) {
            if (!done) Solve();
            // A flat line has no unique inverse, so 0 is returned instead of dividing.
            if (slope == 0.0) return 0.0;
            else return (y - offset) / slope;
        }

        public override double FitValue(double x) {
            if (!done) Solve();
            return x * slope + offset;
        }
    }

    // derived class for proportional fit

    public class ProportionalFit : FitBaseClass {
        /// <summary>
        /// Sum of y/x over the accepted points; the slope is their mean rather than a least-squares
        /// result. Example: (1,2),(2,6) give ratios 2 and 3, so the slope is 2.5.
        /// </summary>
        double sum;

        public ProportionalFit() {
            Reset();
        }

        public override void Reset() {
            sum = 0.0;
            numPoints = 0;
        }

        public override void AddPoint(double x, double y) {
            // Skipped points leave numPoints unchanged.
            if (x == 0.0) return;    // skip points at x = 0
            sum += y / x;
            numPoints++;
        }

        public double Slope {
            get {
                // With no accepted points this is 0/0, which gives NaN in double arithmetic.
                return sum / numPoints;
            }
        }

        public override double Coeff(int Exponent) {
            if (Exponent != 0) throw new ArgumentException();   // proportional fit has only one coefficient
            else return Slope;
        }

        public double InverseFitValue(double y) {
            return y / Slope;
        }

        public override double FitValue(double x) {
            return x * Slope;
        }
    }

    // derived class for power law fit, y=ax^b

    public class PowerLawFit : FitBaseClass {
        /// <summary>
        /// The same sums as LinearFit, but over log10(x) and log10(y).
        /// </summary>
        double sx, sxx, sy, sxy;
        bool done;
        double factor;
        double exponent;

        public PowerLawFit() {
            Reset();
        }

        public override void Reset() {
            sx = sxx = sy = sxy = 0.0;
            numPoints = 0;
            done = false;
        }

        public override void AddPoint(double x, double y) {
            if ((x <= 0.0) || (y <= 0.0)) return;     // logarithm needs positive values
            double lX = Math.Log10(x);
            double lY = Math.Log10(y);
            sx += lX;
            sxx += lX * lX;
            sy += lY;
            sxy += lX * lY;
            numPoints++;
            done = false;
        }

        /// <summary>
        /// Fits log10 y = log10 a + b log10 x and raises the intercept back to a power of 10 to get
        /// the factor. Example: (1,2),(10,20) give delta=1 and an intercept of about 0.301, so the
        /// factor is 2 and the exponent is 1.
        /// </summary>
        private void Solve() {
            double delta = numPoints * sxx - sx * sx;
            factor = Math.Pow(10, (sxx * sy - sx * sxy) / delta);
            exponent = (numPoints * sxy - sx * sy) / delta;
        }

        public double Factor {
            get {
                if (!done) Solve();
                return factor;
            }
        }

        public double Exponent {
            get {
                if (!done) Solve();
                return exponent;
            }
        }

        /// <summary>
        /// 0 selects the factor and any other value the exponent; this.Exponent means the property,
        /// because the parameter shadows its name.
        /// </summary>
        public override double Coeff(int Exponent) {
            if (Exponent == 0) return Factor;
            else return this.Exponent;
        }

        public double InverseFitValue(double y) {
            if (!done) Solve();
            // Solves y = a*x^b for x as (y/a)^(1/b).
            return Math.Pow(y / factor, 1 / exponent);
        }

        public override double FitValue(double x) {
            if (!done) Solve();
            return factor * Math.Pow(x, exponent);
        }
    }

}
