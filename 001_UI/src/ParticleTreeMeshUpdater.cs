using UnityEngine;

/// <summary>
/// Fills the hub tree's mesh with gem particles while a reward is ready to collect. A paid
/// subscription shows the fuller tree.
/// </summary>
public class ParticleTreeMeshUpdater : MonoBehaviour
{
    public ParticleSystem GemParticles;
    public int FreeGemCount = 12;
    public int PaidGemCount = 24;

    /// <summary>
    /// Gems currently shown on the tree; 0 after ClearParticles.
    /// </summary>
    public int GemCount { get; private set; }

    public void PopulateTree(bool paid)
    {
        // Repopulating replaces the current gems rather than adding to them.
        ClearParticles();
        GemCount = paid ? PaidGemCount : FreeGemCount;
        if (GemParticles != null)
        {
            GemParticles.Play();
        }
    }

    public void ClearParticles()
    {
        GemCount = 0;
        if (GemParticles != null)
        {
            GemParticles.Stop();
            GemParticles.Clear();
        }
    }
}
