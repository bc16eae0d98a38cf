/*
 * Maps one numeric input to an output through an operation chosen by the "type" child's text,
 * reading any operands from named children through GetRefValue. The input is set by the
 * "valueChanged" message, by the connected timeline's currentTime on each "tick", or through the
 * input property. The output is recomputed on every read. onChange pushes the output to each entry
 * of _registeredOnChangeList when the change path mentions "input". RefreshOutputList registers
 * the children of "outputs" through AddChangeRef, both in the constructor and on "refresh".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorroNor;
//------------------------------------------------------------------------------

public class SignalProcessorNeuron : NeuronEx
{
    private Neuron                     _type;
    private Neuron                     _input;
    private Neuron                     _outputs;
    private TimelineNeuron             _connectedTimeline;
    /// <summary>
    /// The output children last registered, kept so a refresh can unregister them first.
    /// </summary>
    private List<Neuron>               _outputlist;
    //------------------------------------------------------------------------------

    public SignalProcessorNeuron( Neuron parent, CreationParameters parameters ) : base( parent, parameters )
    {
        _type      = getChild( "type",   true );
        _input     = getChild( "input", true );
        _outputs   = getChild( "outputs",   true );
        // The timeline child is optional and can be replaced or cleared later by the "connect" and
        // "disconnect" messages.
        _connectedTimeline = tryGetChild( "timeline" ) as TimelineNeuron;

        RefreshOutputList();
    }
    //------------------------------------------------------------------------------

    public double input
    {
        get
        {
            return (double)_input.Number;
        }
        set
        {
            _input.Number = value;
        }
    }
    //------------------------------------------------------------------------------

    public double output
    {
        get
        {
            // Computed from the current input on each read; nothing is cached.
            return ProcessValue();
        }
    }
    //------------------------------------------------------------------------------

    private void RefreshOutputList()
    {
        // Registrations from the previous list are removed before the new list is read, so only
        // the current children of "outputs" stay registered.
        if( _outputlist != null )
        {
            for( int count = 0; count < _outputlist.Count; ++count )
            {
                RemoveChangeRef( null, _outputlist[ count ].NeuronRef );
            }
        }

        _outputlist = new List<Neuron>();
        _outputs.getChildren( _outputlist );

        for( int count = 0; count < _outputlist.Count; ++count )
        {
            AddChangeRef( null, _outputlist[ count ].NeuronRef );
        }
    }
    //------------------------------------------------------------------------------

    public override bool onChange( string changePath )
    {
        // The output is computed on every change but written out only for input changes, to each
        // registered entry's toNotify number.
        double value = output;
        if( changePath.Contains( "input" ) && _registeredOnChangeList != null )
        {
            for( int count = 0; count < _registeredOnChangeList.Count; ++count )
            {
                _registeredOnChangeList[ count ].toNotify.Number = value;
            }
        }

        return true;
    }
    //------------------------------------------------------------------------------

    public override void onMessage( Neuron messageItem, Neuron resultItem )
    {
        base.onMessage( messageItem, resultItem );

        string messageName = messageItem.getName();
        switch( messageName )
        {
            case "refresh":
            {
                RefreshOutputList();
                break;
            }
            case "valueChanged":
            {
                // Copies the number of the message's "reference" neuron into the input.
                _input.Number = messageItem.getNeuronRef( "reference" ).Number;
                break;
            }
            case "connect":
            {
                // A message whose reference is not a TimelineNeuron leaves the processor
                // disconnected.
                _connectedTimeline = messageItem.NeuronRef as TimelineNeuron;
                if( _connectedTimeline != null )
                {
                    Debug.Log( "Connected timeline " + _connectedTimeline.getName() + " to processor " + getName() );
                }
                break;
            }
            case "disconnect":
            {
                _connectedTimeline = null;
                Debug.Log( "Disconnected timeline from processor " + getName() );

                break;
            }
            case "tick":
            {
                Update();
                break;
            }
        }
    }
    //------------------------------------------------------------------------------

    private void Update()
    {
        if( _connectedTimeline == null )
        {
            return;
        }

        // While connected, the input follows the timeline's currentTime on each tick.
        _input.Number = _connectedTimeline.getNumber( "currentTime" );
    }
    //------------------------------------------------------------------------------

    private double ProcessValue()
    {
        // Type text not listed below falls back to Through, which returns the input unchanged.
        string type = _type.Text;
        switch( type )
        {
            case "thru":
            case "through":     return Through();
            case "lerp":        return Lerp();
            case "mul":         return Mul();
            case "add":         return Add();
            case "step":        return Step();
            case "equals":      return Equals();
            case "range":       return Range();

            case "inv":         return Inv();

            case "sin":         return Sin();
            case "cos":         return Cos();
            case "sqr":         return Sqr();
            case "pow":         return Pow();

            case "min":         return Min();
            case "max":         return Max();
            case "sign":        return Sign();
            case "easein":      return EaseIn();
            case "easeout":     return EaseOut();
            case "invsqr":      return InvSqr();
        }

        return Through();
    }
    //------------------------------------------------------------------------------

    private double Through()
    {
        return (double)_input.Number;
    }
    //------------------------------------------------------------------------------

    private double Lerp()
    {
        double min, max;
        getChild( "min" ).GetRefValue( out min );
        getChild( "max" ).GetRefValue( out max );

        // The input is clamped to min..max in float and mapped to 0..1. With min 2 and max 6,
        // input 5 gives 0.75, and input 8 clamps to 6 and gives 1. Equal min and max return 0.
        double value = Mathf.Clamp( (float)_input.Number, (float)min, (float)max );
        double range = ( max - min );
        if( range == 0 )
        {
            return 0;
        }
        return ( value - min ) / range;
    }
    //------------------------------------------------------------------------------

    private double Mul()
    {
        double factor;
        // The operand is read again on every call, so a change to it shows on the next read.
        getChild( "factor" ).GetRefValue( out factor );

        return _input.Number * factor;
    }
    //------------------------------------------------------------------------------

    private double Add()
    {
        double delta;
        getChild( "delta" ).GetRefValue( out delta );

        return _input.Number + delta;
    }
    //------------------------------------------------------------------------------

    private double Step()
    {
        double threshold;
        getChild( "threshold" ).GetRefValue( out threshold );

        // Returns 1 at or below the threshold and 0 above it: with threshold 0.5, input 0.5 gives
        // 1 and 0.6 gives 0.
        return ( (double)_input.Number <= threshold ) ? (double)1 : (double)0;
    }
    //------------------------------------------------------------------------------

    private double Equals()
    {
        double testValue;
        getChild( "testValue" ).GetRefValue( out testValue );

        // Returns 1 only when the float-cast input and testValue differ by less than
        // double.Epsilon, else 0.
        return Mathf.Abs( (float)_input.Number - (float)testValue ) < double.Epsilon ? 1 : 0;
    }
    //------------------------------------------------------------------------------

    private double Range()
    {
        double min, max;
        getChild( "min" ).GetRefValue( out min );
        getChild( "max" ).GetRefValue( out max );

        // Returns 1 when the input lies in min..max inclusive, else 0.
        return (double)( ( _input.Number >= min ) && ( _input.Number <= max ) ? 1 : 0 );
    }
    //------------------------------------------------------------------------------

    private double Inv()
    {
        // One minus the input: 0.25 gives 0.75.
        return (double)1 - _input.Number;
    }
    //------------------------------------------------------------------------------

    private double Sin()
    {
        // The input is taken as radians and computed in float precision.
        return (double)Mathf.Sin( (float)_input.Number );
    }
    //------------------------------------------------------------------------------

    private double Cos()
    {
        return (double)Mathf.Cos( (float)_input.Number );
    }
    //------------------------------------------------------------------------------

    private double Sqr()
    {
        double r = _input.Number;
        return r * r;
    }
    //------------------------------------------------------------------------------

    private double Pow()
    {
        double exp;
        getChild( "exp" ).GetRefValue( out exp );

        // Computed in float: input 2 with exp 3 gives 8.
        return (double)Mathf.Pow( (float)_input.Number, (float)exp );
    }
    //------------------------------------------------------------------------------

    private double Min()
    {
        double min;
        getChild( "min" ).GetRefValue( out min );

        // The smaller of the input and "min", so "min" acts as an upper cap: min 3 with input 5
        // gives 3.
        return (double)Mathf.Min( (float)_input.Number, (float)min );
    }
    //------------------------------------------------------------------------------

    private double Max()
    {
        double max;
        getChild( "max" ).GetRefValue( out max );

        // The larger of the input and "max", so "max" acts as a floor: max 1 with input 0.2 gives
        // 1.
        return (double)Mathf.Max( (float)_input.Number, (float)max );
    }
    //------------------------------------------------------------------------------

    private double Sign()
    {
        // Mathf.Sign gives 1 for zero and positive input, and -1 for negative input.
        return (double)Mathf.Sign( (float)_input.Number );
    }
    //------------------------------------------------------------------------------

    private double EaseIn()
    {
        // The input is clamped to 0..1 and smoothed by 3t²−2t³: 0.25 gives 0.15625, 0.5 gives 0.5.
        return (double)Mathf.SmoothStep( 0.0f, 1.0f, Mathf.Clamp01( (float)_input.Number ) );
    }
    //------------------------------------------------------------------------------

    private double EaseOut()
    {
        // The same curve falling from 1 to 0: 0.25 gives 0.84375.
        return (double)Mathf.SmoothStep( 1.0f, 0.0f, Mathf.Clamp01( (float)_input.Number ) );
    }
    //------------------------------------------------------------------------------

    private double InvSqr()
    {
        // Computes 1 − (1 − x)², so 0 gives 0, 0.5 gives 0.75 and 1 gives 1.
        double x = 1 - _input.Number;
        return (double)1 - x * x;
    }
    //------------------------------------------------------------------------------
 }
