// Stand-in for the host's root-level contracts (namespace Agilent.B1500): scripts, the scripting context they
// are evaluated in, and packable items. Written from how the primitive tests plug-in calls it.
// The scripting context's implementation (ScriptContext) is in Scripting.cs.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Transport;

namespace Agilent.B1500
{
	// A setup item whose script settings are evaluated in a scripting context.
	public interface IScript
	{
		void Evaluate(IScriptContext context);
	}

	// An item that unpacks with translations of its parameter values.
	public interface ITranslatablePackableItem
	{
		void Unpack(IParameterPack package, int index, TranslationSet translations);
	}

	// A setup item that packs its settings into, and unpacks them from, a parameter pack.
	public interface IPackable
	{
		void Pack(IParameterPack package);
		void Unpack(IParameterPack package);
	}

	// Named constants, variables and functions, and the evaluation of script text against them.
	public interface IScriptContext
	{
		IQualifiedDouble EvaluateAsNumeric(string script);
		IQualifiedDoubleVectorCollection EvaluateAsNumericVector(string script);
		string EvaluateAsString(string script);
		IDescriptor EvaluateAsDescriptor(string script);
		ScriptDataType EvaluateAsScriptDataType(string script);
		Agilent.B1500.Test.Methods.ServiceInterface.IAlwgData EvaluateAsAlwgData(string script);

		IdentifiableScriptObjectPool Pool { get; }
		void Add(IdentifiableScriptObject item);
		Constant LookUpVectorConstant(string label);
		Expression Parse(string script);

		IScriptContext CreateInnerScopeContext();
		IScriptContext CreateInnerScopeContext(IdentifiableScriptObjectPool pool);

		void CollectFunctions(DatumDescriptorSet collection);
		void CollectConstants(DatumDescriptorSet collection);
		void CollectVariables(DatumDescriptorSet collection);
	}
}
