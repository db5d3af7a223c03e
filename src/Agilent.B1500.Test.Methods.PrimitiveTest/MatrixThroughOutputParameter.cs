/*
 * Matrix script instruction that connects one output parameter to another. It owns a from and a to
 * MatrixOutputParameter and forwards Evaluate and Preset to both. Preset is applied to the
 * instruction itself through the base before its two endpoints.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using TSA=Agilent.B1500.Test.Methods.ServiceInterface;
using UTS=Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.InterOpModels;
namespace Agilent.B1500.Test.Methods.PrimitiveTest {
	public class MatrixThroughOutputParameter : MatrixScript, UTS.IMatrixThroughOutputParameter, ICloneable {
		
		MatrixOutputParameter from;
		MatrixOutputParameter to;
		
		public MatrixThroughOutputParameter(IMatrixSetupContext context) : base(context) {
			
			// doing this to simplify setup in sequence collection class
			// because each instance shall hold the same status 
			from = new MatrixOutputParameter(context);
			to = new MatrixOutputParameter(context);
		}
		
		protected MatrixThroughOutputParameter(MatrixThroughOutputParameter x) : base(x) {
			
			// The endpoints are copied through their own Clone rather than assigned from the
			// source.
			from = (MatrixOutputParameter)x.from.Clone();
			to = (MatrixOutputParameter)x.to.Clone();
		}
		
		public UTS.IMatrixOutputParameter From {
			get { return from; }
		}
		
		public UTS.IMatrixOutputParameter To {
			get { return to; }
		}
		
		public override void Evaluate(IScriptContext context) {
			
			// From is evaluated before To, so an exception from From leaves To unevaluated.
			from.Evaluate(context);
			to.Evaluate(context);
		}
		
		public override object Clone() {
			return new MatrixThroughOutputParameter(this);
		}

		public override void Preset(IMatrixSetupContext context) {
			
			base.Preset(context);
			from.Preset(context);
			to.Preset(context);
		}
	}
}
