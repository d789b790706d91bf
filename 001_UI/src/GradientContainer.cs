using UnityEngine;

[System.Serializable]
public class GradientContainer : ScriptableObject {
    public Gradient colorGradient;
    
    // This should be called every frame when the gradient field is called.
    // It is necessary to make a deep copy of the gradient given to the function, or else Unity's 
    // inspector will implicitly change it because it is the same allocation as the object inside the VirtualGoodsDatabase.
    public Gradient GradientField( string label, Gradient source ) {

        // The stored copy and the returned copy are separate allocations, so editing either one
        // changes neither source nor the other.
        colorGradient = DeepCopy( source );

        return DeepCopy( colorGradient );
    }

    public Gradient DeepCopy(Gradient source) {
        Gradient copy = new Gradient();

        // The keys are rebuilt one by one, so the copy shares no key arrays with source.
        GradientColorKey[] colorKeys = new GradientColorKey[source.colorKeys.Length];
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[source.alphaKeys.Length];

        for(int ii = 0; ii < source.colorKeys.Length; ii++) {
            colorKeys[ii] = new GradientColorKey(source.colorKeys[ii].color, source.colorKeys[ii].time);
        }

        for(int ii = 0; ii < source.alphaKeys.Length; ii++) {
            alphaKeys[ii] = new GradientAlphaKey(source.alphaKeys[ii].alpha, source.alphaKeys[ii].time);
        }

        copy.SetKeys(colorKeys, alphaKeys);

        return copy;
    }
}
