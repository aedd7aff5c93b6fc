/*
 * Gauss-Legendre quadrature with n points on [a, b]: Integrate evaluates f at the nodes and
 * returns the weighted sum. Values fills in the nodes and weights for the interval. It uses fixed
 * [−1, 1] tables for n = 2, 3, 4, 8, 16, 32 and 64, rescaled to [a, b]. Otherwise it calls
 * Generate, which solves for the Legendre roots by Newton's method and maps them to [a, b]
 * directly. Nodes are recomputed on every call.
 */
using System;
using TalriTia.Maths.Algebra;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Integration
{
    public class GaussLegendre : Integrator
    {
        /// <summary>
        /// Number of nodes, fixed at construction; it must be positive.
        /// </summary>
        private int n;

        public GaussLegendre(int n_)
        {
            n = n_;

            if (n <= 0)
            {
                throw new Exception("Number of points <= 0 in Gauss-Legendre integration");
            }
        }

        public override double Integrate(Function f, double a, double b)
        {
            // Bounds within 1e-10 of each other count as an empty interval.
            if (DoubleExtension.EqualTo(a, b, 1.0e-10))
            {
                return 0.0;
            }

            // Reversed bounds recurse with a and b swapped and the result negated, so Values
            // always sees a < b.
            if (b < a)
            {
                return -Integrate(f, b, a);
            }

            // Nodes and weights come back already scaled to [a, b], so the weighted sum needs no
            // further factor; e.g. n = 2 on [0, 2] gives nodes 0.4226 and 1.5774, each with weight
            // 1.
            Values(out double[] abscissas, out double[] weights, a, b);

            double[] functionValues = new double[n];

            for (int i = 0; i < n; i++)
            {
                // f is evaluated exactly n times, only at interior points of [a, b] and never at
                // the endpoints.
                functionValues[i] = f.Value(abscissas[i]);
            }

            // A constant f = 1 returns the sum of the weights, b − a.
            return VectorAlgebra.InnerProduct(functionValues, weights);
        }

        /// <summary>
        /// Computes roots and weights for any n, using the instance's n, and writes them already
        /// mapped to [a, b].
        /// </summary>
        private void Generate(out double[] abscissas, out double[] weights, double a, double b)
        {
            double tol = 1.0e-15;

            abscissas = new double[n];
            weights = new double[n];

            // Midpoint and half-width of [a, b]: a root z in [−1, 1] maps to x1 ± x2·z, and each
            // weight is multiplied by x2.
            double x1 = 0.5 * (b + a);
            double x2 = 0.5 * (b - a);

            // Roots come in ± pairs, so only m = ceil(n/2) of them are solved. For odd n the last
            // pass finds the zero root and writes the middle slot twice.
            int m = (n + 1) / 2;

            for (int i = 0; i < m; i++)
            {
                // Cosine estimate of the (i+1)-th largest root, close enough for Newton to reach
                // that root; e.g. n = 2, i = 0 gives cos(0.3π) ≈ 0.588 against the root 0.577.
                double z = Math.Cos(Math.PI * (i + 0.75) / (n + 0.5));

                double pp;
                double p1, p3;
                double p2;

                double z1;

                // Repeats Newton steps until one step moves z by no more than tol.
                do
                {
                    p1 = 1.0;
                    p2 = 0.0;

                    // Legendre recurrence (j+1)P_{j+1} = (2j+1)zP_j − jP_{j−1}, run from P₀ = 1;
                    // afterwards p1 is P_n(z) and p2 is P_{n−1}(z).
                    for (int j = 0; j < n; j++)
                    {
                        p3 = p2;
                        p2 = p1;

                        p1 = ((2.0 * j + 1.0) * z * p2 - j * p3) / (j + 1);
                    }

                    // Derivative P_n′(z) = n(zP_n − P_{n−1})/(z² − 1), used as the Newton slope.
                    pp = n * (z * p1 - p2) / (z * z - 1.0);

                    // z1 keeps the previous estimate for the convergence test.
                    z1 = z;
                    z = z1 - p1 / pp; // Newton's method 
                } 
                while (Math.Abs(z - z1) > tol);

                // z is positive and decreases with i. So x1 − x2·z fills the lowest slots from a
                // upward, x1 + x2·z fills the highest from b downward, and the nodes end up in
                // ascending order.
                abscissas[i] = x1 - x2 * z;
                abscissas[n - 1 - i] = x1 + x2 * z;

                // Weight 2/((1 − z²)P_n′(z)²), scaled by the half-width x2 and shared with the
                // mirror node.
                weights[i] = 2.0 * x2 / ((1.0 - z * z) * pp * pp); 
                weights[n - 1 - i] = weights[i];
            }
        }

        /// <summary>
        /// Public, so callers can fetch the nodes and weights for [a, b] directly; the outputs are
        /// n long and scaled to that interval.
        /// </summary>
        public void Values(out double[] abscissas, out double[] weights, double a, double b)
        {
            abscissas = new double[n];
            weights = new double[n];

            // Tabulated rules on [−1, 1] list nodes in ascending order, with weights symmetric
            // about the middle that sum to 2, the interval's length. The rescaling step below maps
            // them to [a, b].
            if (n == 2)
            {
                // Two-point rule: equal weights and nodes at ± the same value, which integrates
                // cubics exactly on the interval.
                abscissas[0] = -0.5773502691896257;
                weights[0] = 1.0000000000000002;

                abscissas[1] = 0.5773502691896257;
                weights[1] = 1.0000000000000002;
            }
            else if (n == 3)
            {
                abscissas[0] = -0.7745966692414834;
                weights[0] = 0.5555555555555552;

                // Odd counts have a node at the centre, and it carries the largest weight.
                abscissas[1] = 0;
                weights[1] = 0.8888888888888888;

                abscissas[2] = 0.7745966692414834;
                weights[2] = 0.5555555555555552;
            }
            else if (n == 4)
            {
                // Four-point rule: two symmetric node pairs, with the inner pair weighted more
                // heavily.
                abscissas[0] = -0.8611363115940526;
                weights[0] = 0.34785484513745374;

                abscissas[1] = -0.3399810435848563;
                weights[1] = 0.6521451548625464;

                abscissas[2] = 0.3399810435848563;
                weights[2] = 0.6521451548625464;

                abscissas[3] = 0.8611363115940526;
                weights[3] = 0.34785484513745374;
            }
            else if (n == 8)
            {
                // Eight-point rule; weights grow towards the centre, from about 0.101 at the ends
                // to about 0.363 in the middle.
                abscissas[0] = -0.9602898564975363;
                weights[0] = 0.10122853629037679;

                abscissas[1] = -0.7966664774136268;
                weights[1] = 0.22238103445337445;

                abscissas[2] = -0.525532409916329;
                weights[2] = 0.3137066458778874;

                abscissas[3] = -0.18343464249564978;
                weights[3] = 0.362683783378362;

                abscissas[4] = 0.18343464249564978;
                weights[4] = 0.362683783378362;

                abscissas[5] = 0.525532409916329;
                weights[5] = 0.3137066458778874;

                abscissas[6] = 0.7966664774136268;
                weights[6] = 0.22238103445337445;

                abscissas[7] = 0.9602898564975363;
                weights[7] = 0.10122853629037679;
            }
            else if (n == 16)
            {
                // Sixteen-point rule laid out the same way: entries 0 to 7 are the negative nodes,
                // and entries 8 to 15 are their mirror images with equal weights.
                abscissas[0] = -0.9894009349916499;
                weights[0] = 0.027152459411754058;

                abscissas[1] = -0.9445750230732326;
                weights[1] = 0.062253523938647776;

                abscissas[2] = -0.8656312023878318;
                weights[2] = 0.0951585116824929;

                abscissas[3] = -0.755404408355003;
                weights[3] = 0.12462897125553395;

                abscissas[4] = -0.6178762444026438;
                weights[4] = 0.14959598881657682;

                abscissas[5] = -0.45801677765722737;
                weights[5] = 0.16915651939500256;

                abscissas[6] = -0.2816035507792589;
                weights[6] = 0.1826034150449236;

                abscissas[7] = -0.09501250983763744;
                weights[7] = 0.18945061045506847;

                // Positive half of the 16-point table, mirroring entries 7 down to 0.
                abscissas[8] = 0.09501250983763744;
                weights[8] = 0.18945061045506847;

                abscissas[9] = 0.2816035507792589;
                weights[9] = 0.1826034150449236;

                abscissas[10] = 0.45801677765722737;
                weights[10] = 0.16915651939500256;

                abscissas[11] = 0.6178762444026438;
                weights[11] = 0.14959598881657682;

                abscissas[12] = 0.755404408355003;
                weights[12] = 0.12462897125553395;

                abscissas[13] = 0.8656312023878318;
                weights[13] = 0.0951585116824929;

                abscissas[14] = 0.9445750230732326;
                weights[14] = 0.062253523938647776;

                abscissas[15] = 0.9894009349916499;
                weights[15] = 0.027152459411754058;
            }
            else if (n == 32)
            {
                // Thirty-two-point rule; the outermost nodes lie within about 0.003 of the
                // interval ends, where the weights are smallest.
                abscissas[0] = -0.9972638618494816;
                weights[0] = 0.007018610009469521;

                abscissas[1] = -0.9856115115452684;
                weights[1] = 0.01627439473090571;

                abscissas[2] = -0.9647622555875064;
                weights[2] = 0.02539206530926214;

                abscissas[3] = -0.9349060759377397;
                weights[3] = 0.03427386291302141;

                abscissas[4] = -0.8963211557660521;
                weights[4] = 0.042835898022226704;

                abscissas[5] = -0.84936761373257;
                weights[5] = 0.050998059262376154;

                abscissas[6] = -0.7944837959679424;
                weights[6] = 0.05868409347853558;

                abscissas[7] = -0.7321821187402897;
                weights[7] = 0.06582222277636181;

                abscissas[8] = -0.6630442669302152;
                weights[8] = 0.07234579410884862;

                abscissas[9] = -0.5877157572407623;
                weights[9] = 0.07819389578707044;

                abscissas[10] = -0.5068999089322294;
                weights[10] = 0.08331192422694672;

                abscissas[11] = -0.42135127613063533;
                weights[11] = 0.08765209300440374;

                abscissas[12] = -0.33186860228212767;
                weights[12] = 0.0911738786957639;

                abscissas[13] = -0.23928736225213706;
                weights[13] = 0.09384439908080441;

                abscissas[14] = -0.1444719615827965;
                weights[14] = 0.09563872007927485;

                abscissas[15] = -0.04830766568773831;
                weights[15] = 0.09654008851472785;

                // The second half of the 32-point table mirrors the first: entry 16 + k equals
                // minus entry 15 − k, with the same weight.
                abscissas[16] = 0.04830766568773831;
                weights[16] = 0.09654008851472785;

                abscissas[17] = 0.1444719615827965;
                weights[17] = 0.09563872007927485;

                abscissas[18] = 0.23928736225213706;
                weights[18] = 0.09384439908080441;

                abscissas[19] = 0.33186860228212767;
                weights[19] = 0.0911738786957639;

                abscissas[20] = 0.42135127613063533;
                weights[20] = 0.08765209300440374;

                abscissas[21] = 0.5068999089322294;
                weights[21] = 0.08331192422694672;

                abscissas[22] = 0.5877157572407623;
                weights[22] = 0.07819389578707044;

                abscissas[23] = 0.6630442669302152;
                weights[23] = 0.07234579410884862;

                abscissas[24] = 0.7321821187402897;
                weights[24] = 0.06582222277636181;

                abscissas[25] = 0.7944837959679424;
                weights[25] = 0.05868409347853558;

                abscissas[26] = 0.84936761373257;
                weights[26] = 0.050998059262376154;

                abscissas[27] = 0.8963211557660521;
                weights[27] = 0.042835898022226704;

                abscissas[28] = 0.9349060759377397;
                weights[28] = 0.03427386291302141;

                abscissas[29] = 0.9647622555875064;
                weights[29] = 0.02539206530926214;

                abscissas[30] = 0.9856115115452684;
                weights[30] = 0.01627439473090571;

                abscissas[31] = 0.9972638618494816;
                weights[31] = 0.007018610009469521;
            }
            else if (n == 64)
            {
                // Sixty-four-point rule, the largest tabulated count; counts without a table, such
                // as 5 or 10, go to Generate.
                abscissas[0] = -0.9993050417357722;
                weights[0] = 0.0017832807216962678;

                abscissas[1] = -0.9963401167719552;
                weights[1] = 0.004147033260562521;

                abscissas[2] = -0.9910133714767443;
                weights[2] = 0.006504457968978368;

                abscissas[3] = -0.983336253884626;
                weights[3] = 0.008846759826363935;

                abscissas[4] = -0.973326827789911;
                weights[4] = 0.011168139460131076;

                abscissas[5] = -0.9610087996520538;
                weights[5] = 0.013463047896718736;

                abscissas[6] = -0.9464113748584028;
                weights[6] = 0.015726030476024788;

                abscissas[7] = -0.9295691721319396;
                weights[7] = 0.017951715775697225;

                abscissas[8] = -0.9105221370785028;
                weights[8] = 0.02013482315353018;

                abscissas[9] = -0.8893154459951141;
                weights[9] = 0.022270173808383212;

                abscissas[10] = -0.8659993981540929;
                weights[10] = 0.024352702568710933;

                abscissas[11] = -0.8406292962525804;
                weights[11] = 0.026377469715054645;

                abscissas[12] = -0.8132653151227975;
                weights[12] = 0.02833967261425946;

                abscissas[13] = -0.7839723589433414;
                weights[13] = 0.030234657072402426;

                abscissas[14] = -0.7528199072605319;
                weights[14] = 0.032057928354851606;

                abscissas[15] = -0.7198818501716109;
                weights[15] = 0.03380516183714161;

                abscissas[16] = -0.6852363130542333;
                weights[16] = 0.03547221325688236;

                abscissas[17] = -0.6489654712546573;
                weights[17] = 0.03705512854024007;

                abscissas[18] = -0.6111553551723933;
                weights[18] = 0.0385501531786156;

                abscissas[19] = -0.571895646202634;
                weights[19] = 0.03995374113272036;

                abscissas[20] = -0.5312794640198946;
                weights[20] = 0.04126256324262355;

                abscissas[21] = -0.48940314570705296;
                weights[21] = 0.042473515123653625;

                abscissas[22] = -0.4463660172534641;
                weights[22] = 0.04358372452932347;

                abscissas[23] = -0.4022701579639916;
                weights[23] = 0.04459055816375658;

                abscissas[24] = -0.3572201583376681;
                weights[24] = 0.04549162792741812;

                abscissas[25] = -0.31132287199021097;
                weights[25] = 0.046284796581314396;

                abscissas[26] = -0.2646871622087674;
                weights[26] = 0.04696818281620999;

                abscissas[27] = -0.21742364374000708;
                weights[27] = 0.047540165714830315;

                abscissas[28] = -0.1696444204239928;
                weights[28] = 0.04799938859645833;

                abscissas[29] = -0.12146281929612056;
                weights[29] = 0.0483447622348029;

                abscissas[30] = -0.07299312178779904;
                weights[30] = 0.048575467441503394;

                abscissas[31] = -0.02435029266342443;
                weights[31] = 0.04869095700913973;

                // Entries 32 to 63 mirror entries 31 down to 0 with the same weights.
                abscissas[32] = 0.02435029266342443;
                weights[32] = 0.04869095700913973;

                abscissas[33] = 0.07299312178779904;
                weights[33] = 0.048575467441503394;

                abscissas[34] = 0.12146281929612056;
                weights[34] = 0.0483447622348029;

                abscissas[35] = 0.1696444204239928;
                weights[35] = 0.04799938859645833;

                abscissas[36] = 0.21742364374000708;
                weights[36] = 0.047540165714830315;

                abscissas[37] = 0.2646871622087674;
                weights[37] = 0.04696818281620999;

                abscissas[38] = 0.31132287199021097;
                weights[38] = 0.046284796581314396;

                abscissas[39] = 0.3572201583376681;
                weights[39] = 0.04549162792741812;

                abscissas[40] = 0.4022701579639916;
                weights[40] = 0.04459055816375658;

                abscissas[41] = 0.4463660172534641;
                weights[41] = 0.04358372452932347;

                abscissas[42] = 0.48940314570705296;
                weights[42] = 0.042473515123653625;

                abscissas[43] = 0.5312794640198946;
                weights[43] = 0.04126256324262355;

                abscissas[44] = 0.571895646202634;
                weights[44] = 0.03995374113272036;

                abscissas[45] = 0.6111553551723933;
                weights[45] = 0.0385501531786156;

                abscissas[46] = 0.6489654712546573;
                weights[46] = 0.03705512854024007;

                abscissas[47] = 0.6852363130542333;
                weights[47] = 0.03547221325688236;

                abscissas[48] = 0.7198818501716109;
                weights[48] = 0.03380516183714161;

                abscissas[49] = 0.7528199072605319;
                weights[49] = 0.032057928354851606;

                abscissas[50] = 0.7839723589433414;
                weights[50] = 0.030234657072402426;

                abscissas[51] = 0.8132653151227975;
                weights[51] = 0.02833967261425946;

                abscissas[52] = 0.8406292962525804;
                weights[52] = 0.026377469715054645;

                abscissas[53] = 0.8659993981540929;
                weights[53] = 0.024352702568710933;

                abscissas[54] = 0.8893154459951141;
                weights[54] = 0.022270173808383212;

                abscissas[55] = 0.9105221370785028;
                weights[55] = 0.02013482315353018;

                abscissas[56] = 0.9295691721319396;
                weights[56] = 0.017951715775697225;

                abscissas[57] = 0.9464113748584028;
                weights[57] = 0.015726030476024788;

                abscissas[58] = 0.9610087996520538;
                weights[58] = 0.013463047896718736;

                abscissas[59] = 0.973326827789911;
                weights[59] = 0.011168139460131076;

                abscissas[60] = 0.983336253884626;
                weights[60] = 0.008846759826363935;

                abscissas[61] = 0.9910133714767443;
                weights[61] = 0.006504457968978368;

                abscissas[62] = 0.9963401167719552;
                weights[62] = 0.004147033260562521;

                abscissas[63] = 0.9993050417357722;
                weights[63] = 0.0017832807216962678;
            }
            else
            {
                // Generate already maps to [a, b], so counts handled here must stay out of the
                // rescaling below.
                Generate(out abscissas, out weights, a, b);
            }

            // Same list of counts as the tables above. Adding a table for a new n means adding
            // that count here too, or its nodes stay on [−1, 1].
            if (n == 2 || n == 3 || n == 4 || n == 8 || n == 16 || n == 32 || n == 64)
            {
                // Midpoint and half-width, as defined in Generate.
                double x1 = 0.5 * (b + a);
                double x2 = 0.5 * (b - a);

                for (int j = 0; j < n; j++)
                {
                    // Affine map x = x2·t + x1 from [−1, 1] to [a, b], with the weights scaled by
                    // the factor x2. Example: n = 3 on [0, 1] gives x1 = x2 = 0.5, nodes 0.1127,
                    // 0.5 and 0.8873, and weights 0.2778, 0.4444 and 0.2778.
                    abscissas[j] = x2 * abscissas[j] + x1;
                    weights[j] = x2 * weights[j];
                }
            }
        }
    }
}
