/*
 * Holds two independent sets of macro definitions, operation (user) macros and analysis macros,
 * and moves them to and from a parameter package. Clone and the IO setters copy the sets, so
 * instances never share a set. Inspect and CollectData pass each request on to both sets,
 * operation macros first. Pack writes each macro as a Name/Unit/Definition triple at the macro's
 * position. Unpack clears each set and rebuilds it from the indices of its Name parameters.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	[XmlRoot("DataProcessDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest")]
	public class DataProcessDefinition : AutoMarshalByRefObject, IDataProcessDefinition
	{
		private MacroDefinitionSet operationMacros;
		private MacroDefinitionSet analysisMacros;

		public DataProcessDefinition()
		{
			this.operationMacros = new MacroDefinitionSet();
			this.analysisMacros = new MacroDefinitionSet();
		}

		protected DataProcessDefinition(DataProcessDefinition x)
		{
			// Cloning both sets keeps edits to the copy from reaching the source definition.
			this.operationMacros = (MacroDefinitionSet)x.operationMacros.Clone();
			this.analysisMacros = (MacroDefinitionSet)x.analysisMacros.Clone();
		}
#region describlizationのためにpublicとして定義

		[XmlIgnore]
		IMacroDefinitionSet IDataProcessDefinition.OperationMacros
		{
			get
			{
				return this.OperationMacros;
			}
		}
		[XmlIgnore]
		public MacroDefinitionSet OperationMacros
		{
			get
			{
				return this.operationMacros;
			}
		}
		/// <summary>
		/// The IO properties are the serialized forms of the sets; the plain getters are marked
		/// XmlIgnore.
		/// </summary>
		public MacroDefinitionSet OperationMacrosIO
		{
			get
			{
				return this.operationMacros;
			}
			set
			{
				// オペレーター間で共通データを使用しないようにする
				this.operationMacros = (MacroDefinitionSet)Verify.NotNull((ICloneable)value).Clone();
			}
		}


		[XmlIgnore]
		IMacroDefinitionSet IDataProcessDefinition.AnalysisMacros
		{
			get
			{
				return this.AnalysisMacros;
			}
		}
		[XmlIgnore]
		public MacroDefinitionSet AnalysisMacros
		{
			get
			{
				return this.analysisMacros;
			}
		}
		public MacroDefinitionSet AnalysisMacrosIO
		{
			get
			{
				return this.analysisMacros;
			}
			set
			{
				// オペレーター間で共通データを使用しないようにする
				this.analysisMacros = (MacroDefinitionSet)Verify.NotNull((ICloneable)value).Clone();
			}
		}
#endregion
#region ICloneable のメンバー
		public object Clone()
		{
			return new DataProcessDefinition(this);
		}
#endregion
#region IDataProcessDefinition のメンバー
		/// <summary>
		/// Returns this so that the operation and analysis query setup can be chained.
		/// </summary>
		public DataProcessDefinition SetQueriesForOperation(
			MacroDefinition.IdentifierQuery functionQuery,
			MacroDefinition.IdentifierQuery variableQuery)
		{
			this.operationMacros.SetFunctionQuery(functionQuery);
			this.operationMacros.SetVariableQuery(variableQuery);
			return this;
		}

		public DataProcessDefinition SetQueriesForAnalysis(
			MacroDefinition.IdentifierQuery functionQuery,
			MacroDefinition.IdentifierQuery variableQuery)
		{
			analysisMacros.SetFunctionQuery(functionQuery);
			analysisMacros.SetVariableQuery(variableQuery);
			return this;
		}

		public void Inspect()
		{
			this.operationMacros.Inspect();
			this.analysisMacros.Inspect();

		}

		public void CollectData(DatumDescriptorSet collection)
		{
			this.operationMacros.CollectData(collection);
			this.analysisMacros.CollectData(collection);
		}
#endregion
#region IPackable のメンバー
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);
			// Macro i is written at index i under all three names, so Unpack can match Unit and
			// Definition to a Name by index.
			for (int i = 0; i < operationMacros.Count; ++i)
			{
				MacroDefinition m = this.operationMacros[i];

				package.AddParameter("Function.User.Name", i, m.Name);
				package.AddParameter("Function.User.Unit", i, m.Unit);
				package.AddParameter("Function.User.Definition", i, m.Procedure);
			}
			for (int i = 0; i < analysisMacros.Count; ++i)
			{
				MacroDefinition m = analysisMacros[i];

				package.AddParameter("Function.Analysis.Name", i, m.Name);
				package.AddParameter("Function.Analysis.Unit", i, m.Unit);
				package.AddParameter("Function.Analysis.Definition", i, m.Procedure);
			}
		}

		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);

			// Clearing first means Unpack replaces the set instead of adding to it.
			operationMacros.Clear();
			int[] idx = package.Parameters.IndicesOf("Function.User.Name");
			for (int i = 0; i < idx.Length; ++i)
			{
				Parameter p = package.Parameters[idx[i]];
				// j is the Name parameter's own index, not the loop counter; for Name entries at
				// indices 0 and 2, Unit and Definition are looked up at 0 and 2.
				int j = p.Index;
				MacroDefinition m = operationMacros.Add();
				string name = null;
				p.GetValue(ref name);
				m.Name = name;
				p = package.Parameters["Function.User.Unit", j];
				// A missing Unit or Definition leaves that field as Add() created it.
				if (p != null)
				{
					string unit = null;
					p.GetValue(ref unit);
					m.Unit = unit;
				}
				p = package.Parameters["Function.User.Definition", j];
				if (p != null)
				{
					string definition = null;
					p.GetValue(ref definition);
					m.Procedure = definition;
				}
			}

			analysisMacros.Clear();
			idx = package.Parameters.IndicesOf("Function.Analysis.Name");
			for (int i = 0; i < idx.Length; ++i)
			{
				Parameter p = package.Parameters[idx[i]];
				int j = p.Index;
				MacroDefinition m = analysisMacros.Add();
				string name = null;
				p.GetValue(ref name);
				m.Name = name;
				p = package.Parameters["Function.Analysis.Unit", j];
				if (p != null)
				{
					string unit = null;
					p.GetValue(ref unit);
					m.Unit = unit;
				}
				p = package.Parameters["Function.Analysis.Definition", j];
				if (p != null)
				{
					string definition = null;
					p.GetValue(ref definition);
					m.Procedure = definition;
				}
			}
		}
#endregion
	}	//class
}
