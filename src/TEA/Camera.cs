/*
 * Positions the camera from scripted scene steps. While the scene is on, each Update reads the
 * header of the current phase to pick the action. MoveCamera reads x, y and z from the phase's
 * three text fields, and RotateCamera reads one angle from the first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Globalization;

namespace TEA
{
    public class Camera
    {
        public Vector3 pos;
        public float rot;

        public int movement_speed;

        public void Update(Scene scene)
        {
            if (scene.on)
            {
                if (scene.header[scene.phase] == "MoveCamera")
                {
                    // Coordinates parse with the invariant culture, so any locale reads them alike.
                    pos = new Vector3(float.Parse(scene.text_1[scene.phase], CultureInfo.InvariantCulture), float.Parse(scene.text_2[scene.phase], CultureInfo.InvariantCulture), float.Parse(scene.text_3[scene.phase], CultureInfo.InvariantCulture));
                }

                // This is checked separately rather than as else-if, but a header can match only
                // one of the two. float.Parse throws on text that is not a number.
                if (scene.header[scene.phase] == "RotateCamera")
                {
                    rot = float.Parse(scene.text_1[scene.phase], CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
