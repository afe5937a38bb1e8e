/*
 * Orbits the camera rig from the controls panel input. When the panel is inactive and the animal
 * moves forward or back, the rig eases back to its rest rotation instead.
 */
using UnityEngine;

public class RotateCamAbility : PassiveAbility {

    BaseMoveAbility moveAbility;
    public Transform camRigX, camRigY;

    public override void AbilityStart()
    {
        base.AbilityStart();
        moveAbility = this.GetAbility<BaseMoveAbility>();
    }

    public override void Act()
    {
        if (ControlsPanel.Instance == null) return;
        float zMove = moveAbility.moveDirection.z;
        if (!ControlsPanel.Instance.active && (Mathf.Abs(zMove) > 0.1f))
        {
            // A factor of 8 times deltaTime closes about 13 percent of the remaining angle per
            // frame at 60 fps.
            camRigX.localRotation = Quaternion.Lerp(camRigX.localRotation, Quaternion.identity, Time.deltaTime * 8);
            camRigY.localRotation = Quaternion.Lerp(camRigY.localRotation, Quaternion.identity, Time.deltaTime * 8);
        }
        else
        {
            Vector3 dir = ControlsPanel.Instance.currentVector;
            camRigY.Rotate(dir.y, 0, 0);
            camRigX.Rotate(0, -dir.x, 0);

            Vector3 look = camRigY.eulerAngles;
            // eulerAngles wraps to the range 0 to 360, so values above 180 are upward tilts. The
            // two clamps keep the pitch within 40 degrees either way; for example, 300 becomes 320
            // and 60 becomes 40.
            if (look.x > 180)
            {
                look.x = Mathf.Clamp(look.x, 320, 360);
            }
            else
            {
                look.x = Mathf.Clamp(look.x, 0, 40);
            }
            camRigY.eulerAngles = look;
            camRigY.localEulerAngles = (camRigY.localEulerAngles).XY();
        }
    }
	
}
