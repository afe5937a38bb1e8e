/*
 * Shows a world-space health bar in AngryAnimal mode only. In other modes the ability adds itself
 * as a deactivator and builds no canvas.
 */
using fXoDm9202VIE8131cXent1659aFunttG;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

[TargetRefresh(refreshType = RefreshMask.Update)]
[Prefix("Бар здоровья","Health bar. Вообще, только для AngryAnimal.",PrefixType.Show)]
[RequiredAbility(typeof(Health))]
public class HealthBarAbility : PassiveAbility
{
    private Canvas healthBarCanvas;
    private Image barFill;
    private Health health;

    public override void AbilityStart()
    {
        if (GameManager.Instance.IsAngryAnimal)
        {
            health = GetAbility<Health>();
            healthBarCanvas = Instantiate(GamePrefabs.Prefabs.canvasHealthBar, transform.position, transform.rotation,
                transform);
            healthBarCanvas.worldCamera = Camera.main;
            barFill = healthBarCanvas.transform.GetChild(0).GetChild(0).GetComponentInChildren<Image>();
        }
        else
        {
            AddDeactivator(this);
        }
        base.AbilityStart();
    }

    public override void Act()
    {
        // The canvas is turned to look along the camera's forward direction, so it stays parallel
        // to the view plane.
        healthBarCanvas.transform.LookAt(transform.position + healthBarCanvas.worldCamera.transform.rotation * Vector3.forward,
            healthBarCanvas.worldCamera.transform.rotation * Vector3.up);
        // Lerp clamps t to 1, so a refreshTime of 0.25 or more snaps the fill at once, while 0.1
        // closes 40% of the gap on each Act.
        barFill.fillAmount =
            Mathf.Lerp(barFill.fillAmount, health.Value / health.maxValue, refreshTime * 4);
    }
}
