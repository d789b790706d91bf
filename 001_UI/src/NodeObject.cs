using System;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Plain serialisable data, not a component; Json.NET ignores _dirty.
/// </summary>
public class NodeObject
{
    public Guid   Id;
    public string Name;       // Name of the node object
    public DateTime Timestamp;

    public Guid Condition;  // this determines if this node is open or closed
    public Guid Result;     // if there are subsequent steps

    public Rect R;              // Rectangle on the screen of this gui element

    public UnityEngine.Object CorrespondingObject; // corresponding obj
    [JsonIgnore]
    public bool _dirty;

    public NodeObject( )
    {
        // Each new node gets a new Guid, so deserialising should overwrite Id rather than keep
        // this one.
        Id = Guid.NewGuid( );
        Name = "DEFAULT";
        Timestamp = DateTime.Now;
        // Default screen rectangle at (10, 10), 100 wide and 50 high.
        R = new Rect( 10, 10, 100, 50 );
        _dirty = true;
    }


    public NodeObject( string name )
    {
        Id = Guid.NewGuid( );
        Name = name;
        Timestamp = DateTime.Now;
        R = new Rect( 10, 10, 100, 50 );
        _dirty = true;
    }
}
