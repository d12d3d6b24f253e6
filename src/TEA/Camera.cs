using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TEA
{
    /// <summary>
    /// Camera driven by cutscene steps; each call reads only the current phase of the scene.
    /// </summary>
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
                    // Coordinates parse with the current culture, so a decimal comma locale reads
                    // the text differently.
                    pos = new Vector3(float.Parse(scene.text_1[scene.phase]), float.Parse(scene.text_2[scene.phase]), float.Parse(scene.text_3[scene.phase]));
                }

                if (scene.header[scene.phase] == "RotateCamera")
                {
                    rot = float.Parse(scene.text_1[scene.phase]);
                }
            }
        }
    }
}
