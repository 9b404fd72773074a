/*
 * Converts colors between sRGB and CIE Lab, and tests whether a Lab color maps back inside the RGB
 * cube. RGBToLab linearizes each channel with GammaCorrection, multiplies by a fixed matrix to get
 * XYZ on a 0..100 scale, divides by the reference white and applies LabTransform. LabToRGB and
 * CheckIfGamut run the same chain backwards with the inverse matrix and the Reverse helpers. The
 * helpers are inlined pure functions, while CheckIfGamut keeps its intermediate values in static
 * scratch fields.
 */
using System.Runtime.CompilerServices;
using System;
public class ColorMath
{
    // Assumes input values in range [0..1], converts to CIE 1931 XYZ
    #region Vars
    private static double _ret0,_ret1,_ret2,_temp0,_temp1,_temp2;
    /// <summary>
    /// The switch point of ReverseLabTransform. Its cube is the threshold that LabTransform uses,
    /// so both functions change pieces at the same point.
    /// </summary>
    public const double _DELTA = 0.20689655840396881103515625;
    #endregion
    #region ToLab
    /// <summary>
    /// Expects three channels in 0..1. White (1,1,1) gives linear values of 100 each, Y of 100 and
    /// L of 100, with a and b near 0. Black gives L of 0. The arrays are reused: resultsRGBLinear
    /// ends up holding f(X), f(Y), f(Z), and resultsXYZ holds L, a, b.
    /// </summary>
    public static double[] RGBToLab(float[] c){
        double[] resultsRGBLinear = new double[3]{
              GammaCorrection((double)c[0]),
              GammaCorrection((double)c[1]),
              GammaCorrection((double)c[2])
            }; 
        double[] resultsXYZ = new double[3]{
              0.41240000724792480 * resultsRGBLinear[0] + 0.35760000348091125 * resultsRGBLinear[1] + 0.18050000071525574 * resultsRGBLinear[2],
              0.21259999275207520 * resultsRGBLinear[0] + 0.71520000696182250 * resultsRGBLinear[1] + 0.07220000028610230 * resultsRGBLinear[2],       
              0.01930000074207783 * resultsRGBLinear[0] + 0.11919999867677689 * resultsRGBLinear[1] + 0.95050001144409180 * resultsRGBLinear[2]
            }; 
          resultsRGBLinear[0] = LabTransform(resultsXYZ[0] / 95.0488967895507813);
          resultsRGBLinear[1] = LabTransform(resultsXYZ[1] / 100.000000000000000);
          resultsRGBLinear[2] = LabTransform(resultsXYZ[2] / 108.884002685546880);
          resultsXYZ[0] = 116.0 * resultsRGBLinear[1] -  16.0;
          resultsXYZ[1] = 500.0 * (resultsRGBLinear[0] -  resultsRGBLinear[1]);
          resultsXYZ[2] = 200.0 * (resultsRGBLinear[1] -  resultsRGBLinear[2]);
      return resultsXYZ;
    }
    #endregion
    #region ToRGB
    /// <summary>
    /// Returns raw values without clamping, so Lab input outside the gamut yields channels below 0
    /// or above 1. CheckIfGamut tests for exactly that case.
    /// </summary>
    public static float[] LabToRGB(double[] lab){
    //------------
    //Converts Lab to RGB
    //------------
          double[] XYZ = new double[3]{
            95.0488967895507813 * ReverseLabTransform((lab[0] + 16.0) / 116.0 + lab[1] / 500.0),
            100.000000000000000 * ReverseLabTransform((lab[0] + 16.0) / 116.0),
            108.884002685546880 * ReverseLabTransform((lab[0] + 16.0) / 116.0 - lab[2] / 200.0)
          };
          double[] buffer = new double[3]{
             3.24060010910034180 * XYZ[0] -  1.53719997406005860 * XYZ[1] -  0.49860000610351563 * XYZ[2],
            -0.96890002489089966 * XYZ[0] +  1.87580001354217530 * XYZ[1] +  0.04149999842047691 * XYZ[2],
             0.05570000037550926 * XYZ[0] -  0.20399999618530273 * XYZ[1] +  1.05700004100799560 * XYZ[2]
          };
          XYZ = new double[3]{
             ReverseGammaCorrection(buffer[0]),
             ReverseGammaCorrection(buffer[1]),
             ReverseGammaCorrection(buffer[2])
          };
          return new float[3]{
            (float)XYZ[0],
            (float)XYZ[1],
            (float)XYZ[2],
          };
      }
    #endregion
    #region Gamut
    public static bool CheckIfGamut(double lab0, double lab1, double lab2){
    //------------
    //Converts Lab to RGB and returns if in Gamut (inside standard 0..1 RGB range)
    //------------
          _ret0 = 95.0488967895507813 * ReverseLabTransform((lab0 + 16.0) / 116.0 + lab1 / 500.0);
          _ret1 = 100.000000000000000 * ReverseLabTransform((lab0+ 16.0) / 116.0);
          _ret2 = 108.884002685546880 * ReverseLabTransform((lab0 + 16.0) / 116.0 - lab2 / 200.0);
          _temp0 = 3.24060010910034180 * _ret0 -  1.53719997406005860 * _ret1 -  0.49860000610351563 * _ret2;
          _temp1 = -0.96890002489089966 * _ret0 +  1.87580001354217530 * _ret1 +  0.04149999842047691 * _ret2;
          _temp2 = 0.05570000037550926 * _ret0 -  0.20399999618530273 * _ret1 +  1.05700004100799560 * _ret2;
          _ret0 = ReverseGammaCorrection(_temp0);
          _ret1 = ReverseGammaCorrection(_temp1);
          _ret2 = ReverseGammaCorrection(_temp2);
          // A channel passes only if it lies strictly inside -0.005..1.005, a small tolerance on
          // each side of the 0..1 range.
          return(_ret0> -_allowedVarience && _ret0<1.0+_allowedVarience && _ret1> -_allowedVarience && _ret1 <1.0+_allowedVarience && _ret2 > -_allowedVarience && _ret2 <1.0+_allowedVarience);
      }
    #endregion
    #region Math
    const double _allowedVarience = 0.0049999998882412910;
    #region Gamma
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double GammaCorrection (double u)
    {
        // Input is 0..1, but the result is scaled to 0..100 to match the 100 used for Y of the
        // reference white.
        if (u <= 0.04045) {
            return u / 12.920000076293945 * 100.0;
        }
        return (Math.Pow ((u + 0.054999999701976776) / 1.0549999475479126, 2.4000000953674316) * 100.0);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double ReverseGammaCorrection (double u)
    {
        // Expects input in the 0..100 range; it is scaled to 0..1 before the threshold is
        // compared, matching the 0..1 sRGB threshold.
        if (u / 100.0 <= 0.0031308) {
            return (u / 100.0 * 12.920000076293945);
        }
        return (1.0549999475479126 * Math.Pow (u / 100.0, 0.4166666567325592) - 0.054999999701976776);
    }
    #endregion
    #region Lab
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double LabTransform (double t)
    {
        // Takes a cube root above the threshold and uses a linear segment below it, and
        // ReverseLabTransform undoes each piece. For example, 0 maps to about 0.138, which is the
        // intercept the reverse subtracts.
        if (t > 0.00885645253684985) {
            return (Math.Pow (t, 0.3333333432674408));
        }
        return (t / 0.12841855763822063 + 0.13793103396892548);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double ReverseLabTransform (double t)
    {
        if (t > _DELTA) {
            return t * t * t;
        }
        return 0.12841855763822063 * (t - 0.13793103396892548);
    }
    #endregion
    #endregion
}
