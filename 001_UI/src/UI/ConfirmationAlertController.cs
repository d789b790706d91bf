/*
 * An alert controller that adds a particle container to the base alert. Setup goes straight to the
 * base class, and a helper loads a particle prefab by path and starts its first effect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class ConfirmationAlertController : AlertController
    {
        public Transform ParticlesContainer;

        public override void SetUp(Alert.Config config)
        {
            base.SetUp(config);
        }

        private void PlayParticles(string path)
        {
            // A null path shows no particles.
            if (path == null)
            {
                return;
            }

            GameObject particlesPrefab = UIManager.LoadPrefab(path);
            if (particlesPrefab != null)
            {
                // Passing false keeps the prefab's local position, rotation and scale instead of
                // its world transform.
                particlesPrefab.transform.SetParent(ParticlesContainer, false);
                FXUIController fxController = particlesPrefab.GetComponent<FXUIController>();
                if (fxController != null)
                {
                    fxController.PlayParticle(0);
                }
            }
        }
    }
}
