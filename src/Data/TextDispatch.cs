using Grasshopper.Kernel;
using System.Drawing;
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;
using System.Linq;

namespace BrireMex.Data
{
	/// <summary>
	/// Provides the functionality for checking the number of specific characters in strings.
	/// 提供检查字符串中特定字符数量的功能的类
	/// </summary>
	public class TextDispatch : GH_Component
	{
		/// <summary>
		/// Initializes a new  instance of the TextDispatch class
		/// </summary>
		public TextDispatch()
		  : base("TextDispatch", "TD", "Filter the string based on the number of characters it contains and return a boolean value.\n根据字符串中字符的数量对其进行筛选，返回布尔值。",
				"BrireMex", "Data")
		{
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddTextParameter("Text", "T", "String as list to be dispatched.\n被筛选的字符串列表。", GH_ParamAccess.list);
			pManager.AddTextParameter("Character", "C", "Character as Item to be checked.\n被检查的字符。", GH_ParamAccess.tree);
			pManager[1].Optional = true;
			pManager.AddIntegerParameter("Gate", "G", "The number of character in strings.Integer as Item.\n字符串中的字符数量。", GH_ParamAccess.tree);
		}

		/// <summary>
		/// Registers all the output parameters for this component.
		/// </summary>
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddBooleanParameter("Pattern", "P", "Boolean as List.\n布尔值列表.", GH_ParamAccess.tree);
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// In this method, we retrieve the input data, process it, and set the output data.
		/// </summary>
		/// <param name="DA">The DA object can be used to retrieve data from input parameters and 
		/// to store data in output parameters.</param>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// 声明变量
			List<string> txtStrInput = new List<string>();
			GH_Structure<GH_String> chrTreeInput = new GH_Structure<GH_String>();
			GH_Structure<GH_Integer> intTreeInput = new GH_Structure<GH_Integer>();

			//从输入参数中获取数据
			if (!DA.GetDataList(0, txtStrInput)) return;
			if (!DA.GetDataTree(1, out chrTreeInput)) return;
			if (!DA.GetDataTree(2, out intTreeInput)) return;

			// 处理空数据问题
			if (chrTreeInput.PathCount == 0 && intTreeInput.PathCount > 0)
			{
				// When no characters are given, one empty string per gate is generated on each
				// gate path, turning the test into a minimum-length check.
				chrTreeInput = new GH_Structure<GH_String>();
				foreach (GH_Path path in intTreeInput.Paths)
				{
					// 使用重载的AppendRange方法，提供路径参数
					chrTreeInput.AppendRange(Enumerable.Repeat(new GH_String(string.Empty),
						intTreeInput.get_DataList(path).Count), path);
				}
			}

			//创建一个布尔树来存储比较结果
			GH_Structure<GH_Boolean> finalResult = new GH_Structure<GH_Boolean>();

			//对两个树的每个路径进行配对
			foreach (GH_Path path in chrTreeInput.Paths)
			{
				//成对转化为列表
				List<string> charBranch = chrTreeInput.get_DataList(path).Select(gh => gh.Value).ToList();
				// A path present in the character tree but absent from the gate tree gets an empty
				// count list, so every text on that path passes.
				List<int> countBranch = intTreeInput.PathExists(path) 
					? intTreeInput.get_DataList(path).Select(gh => gh.Value).ToList() 
					: new List<int>();

				// Each text yields one boolean per path: character i is paired with gate i and Zip
				// stops at the shorter list, so extra characters or gates are ignored. An empty
				// character tests total length instead, and only the first char of a longer string
				// is counted. Example: "ABA" with C={"A"}, G={2} gives true.
				var result = from str in txtStrInput
							 select countBranch.Count == 0 ? true // 如果计数分支为空，返回 true
							 : charBranch.Zip(countBranch, (charStr, req) =>
								 string.IsNullOrEmpty(charStr) ? str.Length >= req : str.Count(c => c == charStr[0]) >= req)
										   .All(passed => passed);


				// 将结果添加到 finalResult 的当前路径
				foreach (var x in result)
				{
					// Output branches follow character-tree paths; gate paths with no matching
					// character path produce nothing.
					finalResult.Append(new GH_Boolean(x), path);
				}
			}

			//最后将比较后的结果发送到相应的数据树的分支上去
			DA.SetDataTree(0, finalResult);
		}

		/// <summary>
		/// Provides an Icon for the component.
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.textdispatch;
			}
		}

		/// <summary>
		/// Gets the unique ID for this component. 
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("12C48843-DF1A-4F2C-B8AC-BBCC0DBA6FD9"); }
		}
	}
}
