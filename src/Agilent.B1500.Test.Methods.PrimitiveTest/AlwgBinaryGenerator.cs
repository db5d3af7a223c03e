using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
/// <summary>
/// This class defines the tool to generate ALWG (Arbitrary Linear Waveform Generator) data.
/// This class defines the tool which useable for HPSMU as well as FLEX+LWG,
/// to maintain the consisitence between these applications.
/// </summary>

public class AlwgBinaryGenerator
{
private IAlwgData source;
private AlwgDataByteArray waveform;
/// <summary>
/// Constructor of the ALWG data generator function
/// </summary>
/// <param name="source">The object which implements IAlwgData interface</param>

public AlwgBinaryGenerator( IAlwgData source )
{
// The source is checked before it is stored and before the byte-array converter is built from it.
Throw.ForNullArgs( source );
this.source = source;
// The converter is built once, from the source as given at construction.
this.waveform = new AlwgDataByteArray( source );
}
/// <summary>
/// Get pattern array for the specified ALWG.
/// </summary>
/// <param name="spgu">specifies which ALWG patterns the returning array has.</param>
/// <returns>a pattern array</returns>
/// <exception cref="NoAlwgSequenceAssignedException">
/// When the specified spgu does not contain a AlwgSequenceFunction.
/// </exception>
public byte[] GetPatters( ISpguDescriptor spgu )
{
try
{
return waveform.WaveformToByteArray( (IResourceDescriptor)spgu );
}
catch ( ArgumentOutOfRangeException )
{
// A lookup for an SPGU with no sequence assigned surfaces as ArgumentOutOfRangeException. It is
// reported instead as NoAlwgSequenceAssignedException, carrying only the SPGU text and not the
// original exception.
throw new NoAlwgSequenceAssignedException( spgu.ToString() );
}
}

/// <summary>
/// Get sequence byte array.
/// </summary>
/// <returns>a byte array containing sequence</returns>

public byte[] GetSequence()
{
return waveform.SequenceToByteArray();
}

/// <summary>
/// Returns whether Pulse Switch function is enabled or disabled for the specified ALWG.
/// </summary>
/// <param name="spgu">the ALWG which returning boolean value is correspond to.</param>
/// <returns>
/// the boolean value whether Pulse Switch is enabled or disabled for the specified ALWG, true if Pulse Switch is enabled.
/// </returns>
/// <exception cref="NoAlwgSequenceAssignedException">
/// When the specified spgu does not contain a AlwgSequenceFunction.
/// </exception>
public bool EnablePulseSwitchFor( ISpguDescriptor spgu )
{
try
{
// The pulse switch counts as enabled when the sequence has a transition, or when its normal state
// is false. False is returned only when there is no transition and the normal state is true.
if ( source.PatternSequenceList[(IResourceDescriptor)spgu].PulseSwitchTransition )
{
return true;
}
else if ( !source.PatternSequenceList[(IResourceDescriptor)spgu].PulseSwitchNormalState )
{
return true;
}
return false;
}
catch ( ArgumentOutOfRangeException )
{
throw new NoAlwgSequenceAssignedException( spgu.ToString() );
}
}
}
}
