/*
 * Turns a list of segment angles into a Segment that describes one lining ring. SolveInstance
 * parses each text entry with ParseAngle and passes the list to SegmentFactory.Create. Create
 * validates the angles, first expanding a two- or three-value shorthand into a full ring in place.
 * It then stores the angles, names and groups the segments, and records the key joint width and
 * angle. The smallest angle marks the K segment, its two ring neighbours become L1 and L2, and the
 * rest become B1, B2, … going on from L1. Per-group split angles come from running sums of the
 * angles, and every value reaches Segment's private members through reflection.
 */
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BrireMex.Tunnel_Shield
{
    public class SegmentsData : GH_Component
    {
        public SegmentsData() : base("SegmentsData", "S",
            "Including angle of segments, ID of the Key-Segment, joint offset, \nand the joint angle, etc.包括分块角度、Key块位置、接缝偏移宽度、接缝角度等",
            "BrireMex", "Tunnel Shield")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("SegmentsDegree", "D","Angle of segments as list. Supports numbers and DMS format (e.g., 58°22′7.2″).\n管片角度列表。支持纯数字与度分秒格式（如58°22′7.2″）。\n输入2~3个值将自动推算(K,L,B)，也可输入完整环角度。",GH_ParamAccess.list,new List<string> { "36", "54" });
            pManager.AddIntegerParameter("KeyWidth", "W", "Offset width of Key segment joint.\nK块接缝偏移宽度。", GH_ParamAccess.item, 100);
            pManager.AddAngleParameter("KeyJointsDegree", "K", "Degree of Key segment joint.\nK块接缝角度。", GH_ParamAccess.item, 12.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("SegmentsData", "S", "Segments Data.\n管片分块数据。", GH_ParamAccess.item);
            pManager.AddTextParameter("Test", "T", "Print all the parameters.\n以字符类型输出所有参数。", GH_ParamAccess.item);
        }

        /// <summary>
        /// Parse angle input that may be plain number or DMS (degree°minute′second″) format.
        /// </summary>
        public static double ParseAngle(string input)
        {
            // Null, empty or blank text counts as 0°.
            if (string.IsNullOrWhiteSpace(input)) return 0.0;
            input = input.Trim();

            // Try plain double first
            if (double.TryParse(input, out double plain)) return plain;

            // Parse DMS format: 58°22′7.2″
            double deg = 0, min = 0, sec = 0;
            // Each part is read only when its mark is present, and that part is cut off before the
            // next search, so the marks must appear in degree, minute, second order. A part whose
            // text fails to parse stays 0. For 58°22′7.2″ the result is 58 + 22/60 + 7.2/3600 ≈
            // 58.3687°, and 12°30′ gives 12.5°.
            int d = input.IndexOf('°');
            if (d >= 0)
            {
                double.TryParse(input[..d], out deg);
                input = input[(d + 1)..];
            }
            // Minutes end at either an ASCII apostrophe or the prime sign ′; seconds below end at
            // either a double quote or the double prime ″.
            int m = input.IndexOfAny(new[] { '\'', '′' });
            if (m >= 0)
            {
                double.TryParse(input[..m], out min);
                input = input[(m + 1)..];
            }
            int s = input.IndexOfAny(new[] { '"', '″' });
            if (s >= 0)
            {
                double.TryParse(input[..s], out sec);
            }

            // Text that failed the plain parse and contains none of the marks returns 0.
            return deg + min / 60.0 + sec / 3600.0;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var strDegreeList = new List<string>();
            int width = 0; double angle = 0.0;
            Basic basic = new Basic();

            DA.GetDataList(0, strDegreeList);
            DA.GetData(1, ref width);
            DA.GetData(2, ref angle);

            // The angles are in degrees from here on. Create's validation may replace this list's
            // contents, so it should not be reused afterwards as if it held the raw input.
            var degreeList = strDegreeList.Select(ParseAngle).ToList();

            Segment seg = SegmentsData.SegmentFactory.Create(degreeList, basic, width, angle);

            PrintAll print = new PrintAll();
            string info = print.PrintProperties(seg);
            DA.SetData(0, seg);
            DA.SetData(1, info);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.segmentsData;
        public override Guid ComponentGuid
        {
            get { return new Guid("40AE2DEB-E4DB-4699-9F95-63BDF0130758"); }
        }

        /// <summary>
        /// Throws unless the list has between 3 and 19 values inclusive.
        /// </summary>
        public static void TestData(List<double> degreeList)
        {
            if (degreeList.Count < 3 || degreeList.Count >= 20)
            {
                throw new ArgumentException("Segments should ≥3 and ＜20!\n管片数量应≥3且＜20！");
            }
        }
        private static class SegmentFactory
        {
            public static Segment Create(List<double> degrees, Basic basic, int width, double degree)
            {
                var segment = new Segment();
                // ValidateData must run before SetDegrees and SetID, because it may rewrite
                // degrees in place from shorthand and those later steps read the rewritten list.
                ValidateData(degrees);
                SetDegrees(segment, degrees);
                SetID(segment, degrees);
                SetWidth(segment, basic, width);
                SetKeyJointRadians(segment, degree);
                return segment;
            }
            private static void SetDegrees(Segment segment, List<double> degrees)
            {
                var fieldInfo = typeof(Segment).GetField("_degrees", BindingFlags.NonPublic | BindingFlags.Instance);
                // A copy is stored, so later changes to the caller's list do not reach the
                // Segment.
                fieldInfo?.SetValue(segment, new List<double>(degrees));
            }
            private static void SetID(Segment segment, List<double> degrees)
            {
                // K is the index of the smallest angle. OrderBy is a stable sort, so when several
                // angles tie for smallest, the earliest index wins; for example, [45, 45, …] puts
                // K at 0.
                int n = degrees.Count;
                var idProperty = typeof(Segment).GetProperty("keyID", BindingFlags.Public | BindingFlags.Instance);

                // 1. 找出角度最小的元素的索引
                int K = degrees
                    .Select((value, index) => new { Value = value, Index = index })
                    .OrderBy(item => item.Value)
                    .First()
                    .Index;

                // 2. 根据 K 索引分配 ID
                var KIDs = new List<int> { K };
                var L1L2IDs = new List<int>();
                var BIDs = new List<int>();
                string[] names = new string[n];
                names[K] = $"K";
                // Neighbours wrap around the ring. With K at index 0 of 7 segments, left is 1 (L1)
                // and right is (0 − 1 + 7) % 7 = 6 (L2).
                int left = (K + 1) % n;
                int right = (K - 1 + n) % n;
                names[left] = $"L1";
                names[right] = $"L2";
                L1L2IDs.Add(left);
                L1L2IDs.Add(right);
                int bSegmentCounter = 1;
                // The remaining n − 3 segments, walking on from L1 and stopping before L2, are
                // named B1, B2, … in that order. For 7 segments with K at 0, indices 2 to 5 become
                // B1 to B4.
                for (int i = 2; i <= n - 2; i++)
                {
                    int otherID = (K + i) % n;
                    names[otherID] = $"B{bSegmentCounter}";
                    BIDs.Add(otherID);
                    bSegmentCounter++;
                }

                // 保存 Name List
                var namesField = typeof(Segment).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);
                namesField?.SetValue(segment, names.ToList());


                // 3. 赋值 ID
                var IDs = new List<List<int>> { KIDs, L1L2IDs, BIDs };
                // IDs are grouped as [K], [L1, L2], [B1, …], and SplitRadians below uses the same
                // grouping and order.
                var idsField = typeof(Segment).GetField("_IDs", BindingFlags.NonPublic | BindingFlags.Instance);
                idsField?.SetValue(segment, IDs);

                // 弧度计算并赋值
                double KHalfRadian = RhinoMath.ToRadians(degrees[K]) / 2;

                // Entry i is the running total of angles through segment i minus half of K's
                // angle, in radians. For the ring [36, 54 × 6] this gives, in degrees, 18, 72,
                // 126, 180, 234, 288, 342. With K at index 0, K's middle therefore falls at 0 and
                // its end boundary at 18°.
                var splitRadsFlat = new List<double>();
                double accumulated = 0;
                for (int i = 0; i < n; ++i)
                {
                    accumulated += RhinoMath.ToRadians(degrees[i]);
                    splitRadsFlat.Add(accumulated - KHalfRadian);
                }

                // Each group looks up one value per segment by index. In the example, splitL is
                // [72°, 342°] and splitB is [126°, 180°, 234°, 288°], all stored in radians.
                var splitK = KIDs.Select(id => splitRadsFlat[id]).ToList();
                var splitL = L1L2IDs.Select(id => splitRadsFlat[id]).ToList();
                var splitB = BIDs.Select(id => splitRadsFlat[id]).ToList();

                var splitRadians = new List<List<double>> { splitK, splitL, splitB };
                var SplitFieldInfo = typeof(Segment).GetField("_SplitRadians", BindingFlags.NonPublic | BindingFlags.Instance);
                SplitFieldInfo?.SetValue(segment, splitRadians);

                // BRotationRadians: normalize so first B segment starts at 0
                var bRotationRadians = new List<double>();
                // A ring of three segments has no B segments, so the loop above adds none and this
                // list stays empty.
                if (splitB.Count > 0)
                {
                    double firstBRad = splitB[0];
                    // For the example this yields 0°, 54°, 108° and 162°, stored in radians.
                    bRotationRadians = splitB.Select(r => r - firstBRad).ToList();
                }
                var bRotationFieldInfo = typeof(Segment).GetField("_BRotationRadians", BindingFlags.NonPublic | BindingFlags.Instance);
                bRotationFieldInfo?.SetValue(segment, bRotationRadians);

                // 保存 ID 列表
                idProperty?.SetValue(segment, K);
            }
            private static void SetWidth(Segment segment, Basic basic, int width)
            {
                var widthProperty = typeof(Segment).GetProperty("Width", BindingFlags.Public | BindingFlags.Instance);
                // The sign of the input is dropped, so −100 is treated as 100.
                int IntWidth = Math.Abs(width);

                // The check uses the magnitude, so values up to and including 500 pass.
                if (IntWidth > 500)
                    throw new ArgumentException("Key joint width should ≤500mm!\nKey块接缝偏移宽度应≤500mm！");

                // A magnitude of 0 stays 0, while 1 is replaced by half of basic.Width (integer
                // division), taken from the Basic constructed in SolveInstance.
                if (IntWidth <= 1)
                    IntWidth = IntWidth * basic.Width / 2;

                widthProperty?.SetValue(segment, IntWidth);
            }
            private static void SetKeyJointRadians(Segment segment, double degree)
            {
                var keyJointProperty = typeof(Segment).GetProperty("KeyJointRadians", BindingFlags.Public | BindingFlags.Instance);
                // Only the magnitude counts, and it is treated as degrees; a value of 12 becomes
                // about 0.2094 radians.
                double Radians = RhinoMath.ToRadians(Math.Abs(degree));

                // The limit applies to the magnitude, and exactly 50 passes.
                if (Math.Abs(degree) > 50)
                    throw new ArgumentException("Key joint degree should ≤50°\nKey块接缝偏移角度应≤50°！");

                keyJointProperty?.SetValue(segment, Radians);
            }
            private static void ValidateData(List<double> degrees)
            {
                // Two or three values are shorthand. The smallest is K, and the others are a
                // standard angle D and an adjacent angle B. The ring is rebuilt as K, B, then P
                // copies of D, then B, where P is the count of D blocks that fills the rest of
                // 360°.
                if (degrees.Count == 2 || degrees.Count == 3)
                {
                    double K = degrees.Min();
                    var uniqueValues = degrees.Where(d => Math.Abs(d - K) > 1e-5).Distinct().ToList();

                    double D = 0, B = 0;
                    int P = 0;

                    // When all values are equal, every block uses K's angle. For example, [45, 45]
                    // gives P = round((360 − 45 − 90) / 45) = 5, so the ring is eight segments of
                    // 45°.
                    if (uniqueValues.Count == 0)
                    {
                        D = K;
                        B = K;
                        P = (int)Math.Round((360 - K - 2 * B) / D);
                    }
                    else if (uniqueValues.Count == 1)
                    {
                        // A single other value serves as both D and B. The defaults [36, 54] give
                        // P = round((360 − 36 − 108) / 54) = 4, so the ring is 36, 54, 54, 54, 54,
                        // 54, 54, which is 7 segments.
                        D = uniqueValues[0];
                        B = uniqueValues[0];
                        P = (int)Math.Round((360 - K - 2 * B) / D);
                    }
                    else if (uniqueValues.Count == 2)
                    {
                        // With two other values, each is tried as D with the other as B. For [20,
                        // 65, 70], D = 65 gives P = 200 / 65 ≈ 3.08 and D = 70 gives P = 210 / 70
                        // = 3, so the ring becomes 20, 65, 70, 70, 70, 65.
                        double opt1_A = uniqueValues[0];
                        double opt1_B = uniqueValues[1];
                        double opt1_P = (360.0 - K - 2 * opt1_B) / opt1_A;

                        double opt2_A = uniqueValues[1];
                        double opt2_B = uniqueValues[0];
                        double opt2_P = (360.0 - K - 2 * opt2_B) / opt2_A;

                        bool isOpt1Int = Math.Abs(opt1_P - Math.Round(opt1_P)) < 0.0001 && opt1_P > 0;
                        bool isOpt2Int = Math.Abs(opt2_P - Math.Round(opt2_P)) < 0.0001 && opt2_P > 0;

                        // An assignment counts only when its P is positive and within 0.0001 of a
                        // whole number. When both qualify, the first one tried is kept; when
                        // neither does, the method throws.
                        if (isOpt1Int && !isOpt2Int) { D = opt1_A; B = opt1_B; P = (int)Math.Round(opt1_P); }
                        else if (isOpt2Int && !isOpt1Int) { D = opt2_A; B = opt2_B; P = (int)Math.Round(opt2_P); }
                        else if (isOpt1Int && isOpt2Int) { D = opt1_A; B = opt1_B; P = (int)Math.Round(opt1_P); }
                        else throw new ArgumentException("无法通过试算校核匹配到标准块与邻接块。");
                    }

                    var newDegrees = new List<double> { K, B };
                    // A negative P (the blocks already pass 360) adds none; the sum check rejects it.
                    newDegrees.AddRange(Enumerable.Repeat(D, Math.Max(P, 0)));
                    newDegrees.Add(B);

                    // The caller's list is rewritten in place, and this is how SetDegrees and
                    // SetID see the expanded ring.
                    degrees.Clear();
                    degrees.AddRange(newDegrees);
                }

                // Every list, shorthand or full, must total 360° within 0.0001. A shorthand whose
                // rounded P leaves the total short of or past 360° fails here.
                if (Math.Abs(degrees.Sum() - 360.0) >= 0.0001)
                    throw new ArgumentException("The sum of the angle values should be equal to 360°.\n角度值之和应为360°。");
            }
        }
    }
    /// <summary>
    /// The read-only result of SegmentFactory. Degrees, Names and keyID follow ring position, while
    /// IDs and SplitRadians are both grouped as K, L1/L2 and B. Width and KeyJointRadians hold the
    /// processed key joint inputs.
    /// </summary>
    public class Segment
    {
        public IReadOnlyList<string> Names => _names.AsReadOnly();
        public IReadOnlyList<double> Degrees => _degrees.AsReadOnly();
        public int keyID { get; private set; }
        public IReadOnlyList<List<int>> IDs => _IDs.AsReadOnly();
        public IReadOnlyList<List<double>> SplitRadians => _SplitRadians.AsReadOnly();
        public IReadOnlyList<double> BRotationRadians => _BRotationRadians.AsReadOnly();
        public int Width { get; private set; }
        public double KeyJointRadians { get; private set; }
        private List<string> _names = new List<string>();
        private List<double> _degrees = new List<double>();
        private List<List<int>> _IDs = new List<List<int>>();
        private List<List<double>> _SplitRadians = new List<List<double>>();
        private List<double> _BRotationRadians = new List<double>();
        internal Segment() { }
    }
}
