/*
 * Lays out precast track slabs along stationing intervals and reports them as dictionaries,
 * summary lines and CSV rows. For each input interval it splits the range at blocking avoidance
 * points, then treats each piece on its own. For each piece it lists every count of each slab
 * length that roughly fills the piece, keeps a short list of candidates, and walks the gaps in
 * 0.01 steps until one candidate fits the gap limits. The chosen slabs get their start and end
 * stations, with chainage breaks shifting the end stations. Once every piece is laid, the gaps
 * between neighbouring slabs are measured again across piece boundaries and each slab is marked
 * with the avoidances and breaks it touches.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace BrireMex.Tracklaying
{
    public class TrackslabLaying : GH_Component
    {
        public TrackslabLaying() : base("TrackslabLaying", "SL", "Generate layout data for Prefabricated Concrete Slab\u200Bs based on the corresponding parameters.\n 根据相应参数生成轨道板布板数据。", "BrireMex", "Tracklaying") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntervalParameter("STAs", "S", "Stationing range for Prefabricated Concrete Slab\u200B layout.\n 布置轨道板的里程区间。", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Gap", "G", "Gap between Prefabricated Concrete Slab\u200Bs.\n 设计板缝。", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Length", "L", "Length of Prefabricated Concrete Slab\u200Bs.\n 不同版型的长度。", GH_ParamAccess.list);
            pManager.AddGenericParameter("AvoidanceData", "A", "AvoidanceData.\n 避让数据。", GH_ParamAccess.tree);
            pManager.AddGenericParameter("BrokenChainage", "B", "BrokenChainage Data.\n 断链数据。", GH_ParamAccess.tree);
            // GetDictList treats a null tree or a missing path as an empty list, so a layout runs
            // with no avoidance or break data at all.
            pManager[3].Optional = true; pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("LayoutData", "LD", "Layout data as dictionary.\n布板数据字典。", GH_ParamAccess.tree);
            pManager.AddTextParameter("Summary", "Sum", "Output summary with classification.\n分类汇总。", GH_ParamAccess.tree);
            pManager.AddTextParameter("Table", "Tab", "Output CSV file.\nCSV明细。", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Interval> intervalsTree; if (!DA.GetDataTree(0, out intervalsTree)) return;
            GH_Structure<GH_Number> gapsTree; if (!DA.GetDataTree(1, out gapsTree)) return;
            List<double> slabLengths = new List<double>(); if (!DA.GetDataList(2, slabLengths)) return;
            GH_Structure<IGH_Goo> avoidTree; DA.GetDataTree(3, out avoidTree);
            GH_Structure<IGH_Goo> brokenTree; DA.GetDataTree(4, out brokenTree);
            GH_Structure<GH_ObjectWrapper> outTreeData = new GH_Structure<GH_ObjectWrapper>();
            GH_Structure<GH_String> sumTree = new GH_Structure<GH_String>();
            GH_Structure<GH_String> csvTree = new GH_Structure<GH_String>();

            // Every output for an input path is appended under that same path, so the three output
            // trees mirror the interval tree's branches.
            foreach (GH_Path path in intervalsTree.Paths)
            {
                // Gap values pair with intervals by position within the branch; an interval with
                // no matching gap uses a design gap of 0.
                var intervalsList = intervalsTree.get_Branch(path); var gapsList = (gapsTree.PathExists(path)) ? gapsTree.get_Branch(path) : new List<GH_Number>();
                var avoidances = GetDictList(avoidTree, path);
                // Each break dictionary must carry "OldSTA" and "BrokenChainage"; "Mark" is
                // optional and defaults to an empty string.
                var brokens = GetDictList(brokenTree, path).Select(b => new Broken { OldSTA = Convert.ToDouble(b["OldSTA"]), Diff = Convert.ToDouble(b["BrokenChainage"]), Mark = b.ContainsKey("Mark") ? b["Mark"].ToString() : "" }).ToList();

                for (int r = 0; r < intervalsList.Count; r++)
                {
                    Interval totalInterval = ((GH_Interval)intervalsList[r]).Value;
                    double globalDesignGap = r < gapsList.Count ? ((GH_Number)gapsList[r]).Value : 0;

                    // 避让点拆分板隙
                    var subIntervals = SplitIntervalByAvoidances(totalInterval, avoidances, globalDesignGap);

                    // 预留CSV表头上浮插槽
                    string csvHeader = "Index,StartSTAofSlab,EndSTAofSlab,FrontGap,BackGap,LengthOfSlab,Mark";
                    // The header goes in once per interval, so a branch holding several intervals
                    // gets several header rows, and the Index column restarts at 1 after each
                    // header.
                    csvTree.Append(new GH_String(csvHeader), path);

                    // Slabs from every sub-interval of this one interval collect here, so the
                    // second pass can measure gaps across sub-interval boundaries.
                    List<TempSlab> pathSlabs = new List<TempSlab>();

                    foreach (var sub in subIntervals)
                    {
                        // 判断板缝极值区间内是否有跨越00型避让点（如果有算法不适用，跳过优化）
                        if (avoidances.Any(a => (double)a["STA"] >= sub.T0 && (double)a["STA"] <= sub.T1 && a["TypeCode"].ToString() == "00")) continue;

                        // Breaks are taken on the half-open range [T0, T1), so a break sitting
                        // exactly on a boundary belongs to the later sub-interval.
                        var subBrokens = brokens.Where(b => b.OldSTA >= sub.T0 && b.OldSTA < sub.T1).ToList();
                        double totalDistance = sub.T1 - sub.T0;
                        // Breaks of at least 0.01 in size, of either sign, change the length to
                        // fill; smaller ones only enter the end check further down.
                        double positiveBrokenSum = subBrokens.Where(b => Math.Abs(b.Diff) >= 0.01).Sum(b => b.Diff);
                        double zeroBrokenSum = subBrokens.Where(b => Math.Abs(b.Diff) < 0.01).Sum(b => b.Diff);
                        double adjustedTotalLengthNoGaps = totalDistance + positiveBrokenSum; // baseDistance (已经包含了00型的增减)

                        // 寻找所有整数方案
                        List<Combo> allCombos = new List<Combo>();
                        int[] counts = new int[slabLengths.Count];
                        // counts is one scratch array that FindCombos overwrites as it recurses;
                        // each stored Combo gets its own clone.
                        FindCombos(0, 0, 0, counts, slabLengths, adjustedTotalLengthNoGaps, sub.DesignGap, allCombos);

                        if (allCombos.Count == 0) continue;

                        // 过滤最大调缝次数
                        int minTimes = allCombos.Min(c => Math.Abs(c.Times));
                        // The search keeps combos needing at most about 10% more 0.01 steps than
                        // the best one, capped at 10 extra. For example, minTimes 25 gives
                        // ceil(2.5) = 3, so t_upper is 28. A minTimes of 0 allows only exact fits.
                        int maxAllowedTimes = minTimes == 0 ? 0 : Math.Min((int)Math.Ceiling(minTimes * 0.1), 10);
                        int t_upper = minTimes + maxAllowedTimes;

                        var prunedCombos = allCombos.Where(c => Math.Abs(c.Times) <= t_upper).ToList();

                        // 截取板块总数前五 (同时为了代码过滤)
                        var topNs = prunedCombos.Select(c => c.N).Distinct().OrderBy(n => n).Take(5).ToList();
                        // Only combos whose total slab count is among the five smallest distinct
                        // counts stay in the race.
                        var top5Combos = prunedCombos.Where(c => topNs.Contains(c.N)).ToList();

                        // 组合排序: 优先大块板
                        top5Combos.Sort((c1, c2) =>
                        {
                            for (int i = 0; i < slabLengths.Count; i++)
                            {
                                // The order is descending and lexicographic over slabLengths: more
                                // slabs of the first listed length win, then the second length
                                // breaks ties, and so on.
                                if (c1.Counts[i] != c2.Counts[i]) return c2.Counts[i].CompareTo(c1.Counts[i]);
                            }
                            return 0;
                        });

                        // 极值校验与调缝
                        Combo bestCombo = null;
                        double[] finalGaps = null;
                        foreach (var combo in top5Combos)
                        {
                            // The first combo in sorted order whose interior gaps stay within
                            // [GapMin, GapMax] is chosen. If none fits, the sub-interval gets no
                            // slabs.
                            if (TryAdjustGaps(combo, sub.DesignGap, sub.GapMin, sub.GapMax, out finalGaps))
                            {
                                bestCombo = combo;
                                break;
                            }
                        }

                        // 落空则继续优化
                        if (bestCombo == null) continue;

                        // 生成最终平铺数据
                        int slabN = bestCombo.N;

                        // 算总板缝
                        double sumGaps = finalGaps.Sum();

                        // 防鱼眼闭合：将可能的单侧浮点残差补偿到末端板缝，确保空间连续
                        double calcEnd = bestCombo.TotalSlabLen + sumGaps;
                        // exactEnd is the sub length plus every break diff in it. calcEnd can miss
                        // it by the rounding of Times to whole 0.01 steps. The difference is added
                        // to the gap before the last slab, or to the trailing half gap when there
                        // is one slab.
                        double exactEnd = adjustedTotalLengthNoGaps + zeroBrokenSum;
                        double residual = exactEnd - calcEnd;
                        if (slabN > 1) finalGaps[slabN - 1] += residual;
                        else finalGaps[1] += residual;

                        List<double> flatLengths = new List<double>();
                        // Expands the counts into one length per slab, in slabLengths order. For
                        // example, counts {2,1} over lengths {6.45, 4.95} gives 6.45, 6.45, 4.95.
                        for (int i = 0; i < slabLengths.Count; i++) for (int j = 0; j < bestCombo.Counts[i]; j++) flatLengths.Add(slabLengths[i]);

                        double currSTA = sub.T0;
                        double minGap = double.MaxValue, maxGap = double.MinValue;

                        for (int i = 0; i < slabN; i++)
                        {
                            double startSTA = currSTA + finalGaps[i];
                            double slabLen = flatLengths[i];
                            // A break whose old station falls on a slab shortens its end station
                            // by the break's Diff. The slab's physical Length stays the same, and
                            // the next slab starts from this shifted end.
                            double slabBrokenSum = subBrokens.Where(b => b.OldSTA > startSTA - 1e-6 && b.OldSTA <= startSTA + slabLen + 1e-6).Sum(b => b.Diff);
                            double endSTA = startSTA + slabLen - slabBrokenSum;

                            pathSlabs.Add(new TempSlab { StartSTA = startSTA, EndSTA = endSTA, Length = slabLen, FrontGap = finalGaps[i], BackGap = finalGaps[i + 1] });

                            // Only interior gaps 1..N-1 count toward the reported extremes; the
                            // two half gaps at the ends are left out.
                            if (i > 0 && i < slabN) { minGap = Math.Min(minGap, finalGaps[i]); maxGap = Math.Max(maxGap, finalGaps[i]); }
                            currSTA = endSTA;
                        }

                        if (slabN <= 1) { minGap = sub.DesignGap; maxGap = sub.DesignGap; }

                        // 推送引擎监控
                        string brokenStr = subBrokens.Count > 0 ? $" | 包含断链:{subBrokens.Count}处" : "";
                        // Lists the count for each slab length and drops lengths with zero slabs,
                        // for example "6.45m:12块, 4.95m:2块".
                        string sumStr = $"区间[{sub.T0:F4} - {sub.T1:F4}] | 板缝极值:[{minGap:F4}, {maxGap:F4}] | 调缝:{bestCombo.Times}次 | {string.Join(", ", slabLengths.Select((len, idx) => $"{len}m:{bestCombo.Counts[idx]}块").Where(s => !s.EndsWith(":0块")))}{brokenStr}";
                        sumTree.Append(new GH_String(sumStr), path);
                    }

                    // 简化版Mark匹配并出表
                    for (int i = 0; i < pathSlabs.Count; i++)
                    {
                        TempSlab item = pathSlabs[i];
                        // The first slab keeps its leading half gap and the last keeps its
                        // trailing half gap. Every other gap is measured between the actual
                        // neighbouring stations, which also spans any skipped sub-interval in
                        // between.
                        if (i > 0) item.FrontGap = item.StartSTA - pathSlabs[i - 1].EndSTA;
                        if (i < pathSlabs.Count - 1) item.BackGap = pathSlabs[i + 1].StartSTA - item.EndSTA;

                        string marks = GetMarks(item.StartSTA, item.EndSTA, item.FrontGap, item.BackGap, avoidances, brokens);

                        // The dictionary values are rounded to 4 decimals, and the CSV row below
                        // uses the same precision through F4.
                        Dictionary<string, object> dictOut = new Dictionary<string, object> {
                            { "Index", i + 1 }, { "StartSTA", Math.Round(item.StartSTA, 4) }, { "EndSTA", Math.Round(item.EndSTA, 4) },
                            { "FrontGap", Math.Round(item.FrontGap, 4) }, { "BackGap", Math.Round(item.BackGap, 4) }, { "Length", Math.Round(item.Length, 4) }, { "Mark", marks }
                        };

                        outTreeData.Append(new GH_ObjectWrapper(dictOut), path);

                        // 出表不需要逗号继续 带入字符串
                        csvTree.Append(new GH_String($"{i + 1},{item.StartSTA:F4},{item.EndSTA:F4},{item.FrontGap:F4},{item.BackGap:F4},{item.Length:F4},{marks}"), path);
                    }
                }
            }

            DA.SetDataTree(0, outTreeData); DA.SetDataTree(1, sumTree); DA.SetDataTree(2, csvTree);
        }

        // =========================================================
        // 算法组件
        // =========================================================

        // 最大块算法 (递归回溯态)
        private void FindCombos(int typeIdx, double currentOcc, double currentSlabLen, int[] counts, List<double> lengths, double L, double gap, List<Combo> results)
        {
            // Reaching this point means every slab type has a count. The candidate is kept only if
            // its occupied length misses L by less than the shortest slab length.
            if (typeIdx == lengths.Count)
            {
                double occ = Math.Abs(L - currentOcc);
                // 容差约束极大占位误差 (规定规划占位必须小于最小板长)
                if (occ < lengths.Min())
                {
                    // Times is the signed miss in 0.01 steps, where a positive value means the
                    // gaps must widen. For example, L - currentOcc = 0.234 gives 23, and -0.126
                    // gives -13.
                    int times = (int)Math.Round((L - currentOcc) * 100.0);
                    results.Add(new Combo { Counts = (int[])counts.Clone(), TotalSlabLen = currentSlabLen, TotalOcc = currentOcc, Times = times});
                }
                return;
            }

            // 加：类型2 根据更短版本查询 取整（对目标长度后面的那一块取整）
            int maxItems = (int)Math.Ceiling((L + lengths.Min() - currentOcc) / (lengths[typeIdx] + gap));
            // 类型1：最长模式理论值+1个误差 -- 减：类型3 根据自己板型目标长度查询 取整
            maxItems = Math.Max(0, maxItems + 1);

            // The upper bound is ceil((L + minLen - currentOcc) / (len + gap)) + 1, floored at 0.
            // The loop also stops early once the occupied length exceeds L by more than minLen +
            // gap, because higher counts can only overshoot further.
            for (int i = 0; i <= maxItems; i++)
            {
                counts[typeIdx] = i;
                // Each slab occupies its own length plus one design gap, so a layout of N slabs
                // occupies N gaps in total. This equals N-1 interior gaps plus the two half gaps
                // at the ends.
                double nextOcc = currentOcc + i * (lengths[typeIdx] + gap);
                double nextSlabLen = currentSlabLen + i * lengths[typeIdx];

                // 剪枝优化: 当前累加已大幅超出容差，停止该短板的叠加
                if (nextOcc - L > lengths.Min() + gap) break;

                FindCombos(typeIdx + 1, nextOcc, nextSlabLen, counts, lengths, L, gap, results);
            }
        }

        // 极值校验与来回调缝 (赋值达到设计框架下的范围线)
        private bool TryAdjustGaps(Combo combo, double gap, double minG, double maxG, out double[] finalGaps)
        {
            int N = combo.N;
            // There are N+1 gaps: index 0 is the half gap before the first slab, index N is the
            // half gap after the last, and 1..N-1 sit between slabs.
            finalGaps = new double[N + 1];
            // 初始平摊
            for (int i = 0; i <= N; i++) finalGaps[i] = gap;
            finalGaps[0] = gap / 2.0; finalGaps[N] = gap / 2.0;

            // 单块板直接返回
            if (N <= 1) return combo.Times == 0;

            // 均衡板隙打散对称调缝算法核心
            List<int> priority = new List<int>();
            // The order runs from the outside in, alternating ends. For N = 5 it is [1, 4, 2, 3],
            // and for N = 4 it is [1, 3, 2].
            for (int k = 1, j = N - 1; k <= j; k++, j--)
            {
                priority.Add(k);
                if (k != j) priority.Add(j);
            }

            int steps = Math.Abs(combo.Times);
            double stepVal = combo.Times > 0 ? 0.01 : -0.01;

            if (priority.Count > 0)
            {
                for (int t = 0; t < steps; t++)
                {
                    // Steps go round-robin through the priority list, so the extra width spreads
                    // evenly. For example, 6 steps over [1, 4, 2, 3] add two steps to gaps 1 and 4
                    // and one step to gaps 2 and 3.
                    int targetIdx = priority[t % priority.Count];
                    finalGaps[targetIdx] += stepVal;
                }
            }

            // 终极防爆检验
            for (int i = 1; i < N; i++)
            {
                // Only interior gaps are checked, with a tolerance of 1e-5; the two end half gaps
                // are not tested against the limits.
                if (finalGaps[i] < minG - 1e-5 || finalGaps[i] > maxG + 1e-5) return false;
            }
            return true;
        }

        // =========================================================
        // 分段引擎：源于边界时剔除单点需求干扰与计算避免针对需求的连续防漏
        // =========================================================
        private class SubInterval
        {
            public double T0 { get; set; }
            public double T1 { get; set; }
            /// <summary>
            /// A value of 0 here means no limit. After SplitIntervalByAvoidances, an unbounded
            /// GapMax is stored as double.MaxValue.
            /// </summary>
            public double GapMin { get; set; }
            public double GapMax { get; set; }
            public double DesignGap { get; set; }
        }

        private class Combo
        {
            public int[] Counts { get; set; }
            public double TotalSlabLen { get; set; }
            public double TotalOcc { get; set; }
            /// <summary>
            /// The signed number of 0.01 steps that the interior gaps must absorb; see FindCombos.
            /// </summary>
            public int Times { get; set; }
            /// <summary>
            /// N is computed from Counts on every access.
            /// </summary>
            public int N => Counts.Sum();
        }

        private class Broken
        {
            public double OldSTA { get; set; }
            public double Diff { get; set; }
            public string Mark { get; set; }
        }

        private class TempSlab
        {
            public double StartSTA { get; set; }
            public double EndSTA { get; set; }
            public double Length { get; set; }
            public double FrontGap { get; set; }
            public double BackGap { get; set; }
        }

        private List<SubInterval> SplitIntervalByAvoidances(Interval total, List<Dictionary<string, object>> avoids, double globalGap)
        {
            // An avoidance splits the interval only if it says it cannot be crossed or its
            // TypeCode starts with "0"; all others only show up in marks.
            var points = avoids.Where(a => {
                if (a.ContainsKey("CanCross") && !(bool)a["CanCross"]) return true;
                if (a.ContainsKey("TypeCode") && a["TypeCode"].ToString().StartsWith("0")) return true; // 原子定做型必须截断
                return false;
            })
            .Select(a => {
                double sta = Convert.ToDouble(a["STA"]);
                double len = a.ContainsKey("Length") ? Convert.ToDouble(a["Length"]) : 0;
                Interval limit = a.ContainsKey("RangeOfGap") ? (Interval)a["RangeOfGap"] : new Interval(0, Double.MaxValue);
                // A RangeOfGap of (0, 0) is treated the same as a missing one: no gap limit.
                if (limit.T0 == 0 && limit.T1 == 0) limit = new Interval(0, Double.MaxValue);
                return new { Start = sta - len / 2.0, End = sta + len / 2.0, STA = sta, Limit = limit, IsPt = (len < 0.001) };
            }).OrderBy(a => a.STA).ToList();

            List<SubInterval> subs = new List<SubInterval>();
            double cursor = total.T0;

            foreach (var p in points)
            {
                if (p.IsPt) {
                    // A point avoidance cuts the range only if it lies strictly between the cursor
                    // and the interval end. The piece before it carries no gap limits of its own.
                    if (p.STA > cursor && p.STA < total.T1) { subs.Add(new SubInterval { T0 = cursor, T1 = p.STA }); cursor = p.STA; }
                }
                else {
                    if (p.Start > cursor && p.Start < total.T1) subs.Add(new SubInterval { T0 = cursor, T1 = p.Start });
                    double segStart = Math.Max(cursor, p.Start);
                    // A sized avoidance becomes its own sub-interval, clipped to the cursor and
                    // the interval end, with its RangeOfGap as limits. Avoidances that overlap
                    // ones already passed are only laid from the cursor onward.
                    double segEnd = Math.Min(total.T1, p.End);
                    if (segEnd > segStart) {
                        subs.Add(new SubInterval { T0 = segStart, T1 = segEnd, GapMin = p.Limit.T0, GapMax = p.Limit.T1 });
                        cursor = segEnd;
                    }
                }
            }
            if (cursor < total.T1) subs.Add(new SubInterval { T0 = cursor, T1 = total.T1 });

            foreach (var sub in subs)
            {
                double minG = (sub.GapMin == 0) ? 0 : sub.GapMin;
                double maxG = (sub.GapMax == 0) ? double.MaxValue : sub.GapMax;

                var boundaryPts = points.Where(a => a.IsPt && (Math.Abs(a.STA - sub.T0) < 0.001 || Math.Abs(a.STA - sub.T1) < 0.001));
                // Point avoidances within 0.001 of either end of a sub-interval narrow its gap
                // range to the intersection of their limits.
                foreach (var pt in boundaryPts) { minG = Math.Max(minG, pt.Limit.T0); maxG = Math.Min(maxG, pt.Limit.T1); }
                sub.GapMin = minG; sub.GapMax = maxG;
                double finalDesGap = globalGap;
                // A global gap outside the range is replaced by the upper limit when there is one,
                // otherwise by the lower. For example, 0.07 with range [0.08, 0.12] becomes 0.12.
                if (finalDesGap < minG || finalDesGap > maxG) finalDesGap = (maxG != double.MaxValue) ? maxG : minG;
                sub.DesignGap = finalDesGap;
            }
            // Pieces shorter than 0.001 are dropped, such as the piece left when a split point
            // sits right at an interval end.
            return subs.Where(s => s.T1 - s.T0 >= 0.001).ToList();
        }

        // 标记Mark匹配 (简化版Mark合并)
        private string GetMarks(double startSTA, double endSTA, double frontGap, double backGap, List<Dictionary<string, object>> avoids, List<Broken> brokens)
        {
            List<string> marks = new List<string>();
            // The slab midpoint decides which sized avoidances of types other than "00" apply to
            // the slab.
            double mid = (startSTA + endSTA) / 2.0;
            foreach (var a in avoids)
            {
                double sta = Convert.ToDouble(a["STA"]);
                double len = a.ContainsKey("Length") ? Convert.ToDouble(a["Length"]) : 0;
                string m = a.ContainsKey("Mark") ? a["Mark"].ToString() : "";
                string type = a.ContainsKey("TypeCode") ? a["TypeCode"].ToString() : "";

                // A point avoidance belongs to a slab when it lies on the slab or in the first
                // half of its back gap, with a 0.001 allowance.
                if (len < 0.001) { if (sta >= startSTA && sta <= endSTA + backGap / 2.0 + 0.001) { marks.Add(m); } }
                else {
                    // Type "00" avoidances are marked on the slab whose back gap holds the
                    // avoidance start, and on the slab whose front gap holds its end, within 0.001.
                    if (type == "00") { if ((sta - len / 2.0 >= endSTA - 0.001 && sta - len / 2.0 <= endSTA + backGap + 0.001) || (sta + len / 2.0 >= startSTA - frontGap - 0.001 && sta + len / 2.0 <= startSTA + 0.001)) marks.Add(m); }
                    else { if (mid >= sta - len / 2.0 && mid <= sta + len / 2.0) marks.Add(m); }
                }
            }
            // A break is marked on a slab if its old station lies on the slab or anywhere in its
            // back gap. Breaks with an empty Mark are skipped.
            foreach (var b in brokens) { if (b.OldSTA >= startSTA && b.OldSTA <= endSTA + backGap + 0.001 && !string.IsNullOrEmpty(b.Mark)) marks.Add(b.Mark); }
            // Repeated marks appear once, in order of first appearance, joined with " | ".
            return marks.Count > 0 ? string.Join(" | ", marks.Distinct()) : "";
        }
        private List<Dictionary<string, object>> GetDictList(GH_Structure<IGH_Goo> tree, GH_Path path)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            // Items that are not a wrapped Dictionary<string, object> are ignored.
            if (tree != null && tree.PathExists(path)) { foreach (var item in tree.get_Branch(path)) { if (item is GH_ObjectWrapper wrapper && wrapper.Value is Dictionary<string, object> dict) list.Add(dict); } }
            return list;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.trackLayout;
        public override Guid ComponentGuid => new Guid("DFD3791D-F9C8-4E65-85A4-92F65500FB74");
    }
}
