/*
 * Positions the 3D camera and builds its view and projection matrices for several modes: chasing
 * the player, resting above terrain, fixed battle and scene views, and a slow orbit for menus.
 * Each mode overwrites pos, up and ahead, then writes either viewMatrix or battleViewMatrix, so
 * the caller must read the matrix that mode just updated. staticPos is shared between modes: the
 * Update overloads replace it, while UpdateForMenu and UpdateForScene read whatever value was last
 * stored. The static helpers build a rotated look-at matrix and find battle positions from map
 * size and terrain height.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCrossII;

namespace ArcLancer
{
    public class Camera
    {
        public Vector3 pos;
        public Vector3 staticPos;
        public Vector3 staticBattle;
        public Quaternion orientation;
        public Vector3 up;
        /// <summary>
        /// staticUp stays the world up vector. The chase, battle and scene views pass it to
        /// CreateLookAt; only the menu view uses the rotated up.
        /// </summary>
        Vector3 staticUp;

        public Matrix battleViewMatrix;
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        
        /// <summary>
        /// Same field of view and far plane as projectionMatrix, but the near plane is pushed to
        /// 150, so nothing closer than 150 units is drawn.
        /// </summary>
        public Matrix closeProjectionMatrix;

        /// <summary>
        /// Accumulated menu orbit; each UpdateForMenu call multiplies in another small turn.
        /// </summary>
        public Quaternion rotation = Quaternion.Identity;

        public Vector3 ahead;

        public BoundingBox collision;
        public BasicEffect effect;
        EffectParameter light;

        //Viewspace camera
        public Camera()
        {
            //where is the Camera in relation to player?
            staticPos = new Vector3(0, 70, 150);
            // Offset added to the map centre by GetBattleCamera.
            staticBattle = new Vector3(0,90,250);
            staticUp = Vector3.Up;
        }

        public void Update(Player player)
        {
            // The chase offset is reset on every call, replacing the constructor's value and any
            // value left by the other overloads.
            this.staticPos = new Vector3(0, 32, 128);
             
            //Camera stuff
            pos = Vector3.Transform(staticPos, Matrix.CreateFromQuaternion(player.rotation));

            // The offset is rotated by the player's orientation before being added, so the camera
            // keeps the same spot in the player's own frame as the player turns.
            pos += player.pos;

            
            // A 2x2x2 box centred on the camera.
            collision = new BoundingBox(pos - new Vector3(1, 1, 1), pos +
                new Vector3(1, 1, 1));
            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(player.rotation));
            ahead = Vector3.Transform(
                staticPos+new Vector3(0,0,-10),
                Matrix.CreateFromQuaternion(player.rotation));
            ahead += player.pos;

            // Looks at the player's position, not at ahead.
            viewMatrix = Matrix.CreateLookAt(pos, player.pos, staticUp);

            // Rebuilt on each call from Main.aspect_ratio, so a changed aspect ratio takes effect
            // on the next update; the near plane is 1 and the far plane 650.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Main.aspect_ratio, 1.0f, 650.0f);

            closeProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Main.aspect_ratio, 150.0f, 650.0f);
        }

        public void UpdateForGround(TEA.Map map) {
 
            // Only where the heightmap covers the camera, pos is lifted to at least terrain height
            // plus terrainBumpiness. The height is sampled at the camera's X and Z with Y fixed at
            // 32.
            if (map.height_info.IsOnHeightmap(pos)&& 
                pos.Y < map.terrainBumpiness +
                map.height_info.GetHeight(
                           new Vector3(pos.X, 32,pos.Z))
                           )
            {
                // With terrain height 20 and bumpiness 5, a camera at Y 12 moves up to 25; a
                // camera already at 30 is left alone.
                pos.Y =  
                    map.terrainBumpiness + 
                    map.height_info.GetHeight(
                        new Vector3(pos.X,32,pos.Z));
            }
        
            // The box is rebuilt because pos may have moved.
            collision = new BoundingBox(pos - new Vector3(1, 1, 1), pos +
                 new Vector3(1, 1, 1));
        
        }
        public void Update(Vector3 lookatPos, Player player)
        {
            
            // A fixed world position: pos ignores where the player is, and only up and ahead use
            // the player's rotation.
            this.staticPos = new Vector3(0, 150, 250);

            //Camera stuff
            pos = staticPos ;

            
            
            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(player.rotation));
            ahead = Vector3.Transform(staticPos + new Vector3(0, 0, -10), Matrix.CreateFromQuaternion(player.rotation));
            ahead += lookatPos;

            // Writes battleViewMatrix and leaves viewMatrix unchanged; the far plane here is 700.
            battleViewMatrix = Matrix.CreateLookAt(pos, lookatPos, staticUp);

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Main.aspect_ratio, 1.0f, 700.0f);

        }

        public void Update(Vector3 lookatPos, Vector3 staticPosition, Player player)
        {
            // Same as the previous overload, except the fixed position comes from the caller and
            // is kept in staticPos.
            staticPos = staticPosition;

            //Camera stuff
            pos = staticPos ;

           

            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(player.rotation));
            ahead = Vector3.Transform(staticPos + new Vector3(0, 0, -10), Matrix.CreateFromQuaternion(player.rotation));
            ahead += lookatPos;

            battleViewMatrix = Matrix.CreateLookAt(pos, lookatPos, staticUp);

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Main.aspect_ratio, 1.0f, 700.0f);
           
        }

        /// <summary>
        /// Needs no player: up and ahead are unrotated, and staticPos is not touched.
        /// </summary>
        public void UpdateForBattle(Vector3 lookatPos, Vector3 staticPosition) {

            pos = staticPosition;
           
            up = staticUp;
            // ahead is 10 units along -Z from the camera.
            ahead = staticPosition + new Vector3(0, 0, -10);
           

            battleViewMatrix = Matrix.CreateLookAt(pos, lookatPos, up);

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Main.aspect_ratio, 1.0f, 700.0f);
        
        }

        public void UpdateForScene(Vector3 lookatPos, Vector3 newPos, Player player)
        {

            // Only viewMatrix is rebuilt; the projection stays as the last update left it.
            pos = newPos;
          
            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(player.rotation));
            ahead = Vector3.Transform(staticPos + new Vector3(0, 0, -10), Matrix.CreateFromQuaternion(player.rotation));

            viewMatrix = Matrix.CreateLookAt(newPos, lookatPos, staticUp);

           
        }

        public void UpdateForMenu() {
            // 0.005 radians about the Y axis per call, so a full turn takes about 1257 calls.
            Quaternion turn = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0),.005f);

            rotation *= turn;

            pos = Vector3.Transform(staticPos, Matrix.CreateFromQuaternion(rotation));

            // The orbit is centred on the world origin.
            pos += Vector3.Zero;

            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(rotation));
            ahead = Vector3.Transform(staticPos + new Vector3(0, 0, -10),
                Matrix.CreateFromQuaternion(rotation));
            ahead += Vector3.Zero;

            // Looks toward ahead, a point 10 units further along the rotated -Z from the camera,
            // using the rotated up vector, so the view turns with the orbit.
            viewMatrix = Matrix.CreateLookAt(pos, ahead, up); 
        }

        /// <summary>
        /// Builds each rotation about its given axis and normalizes it, then multiplies yaw, pitch
        /// and roll in that order. Quaternion products do not commute, so changing the order
        /// changes the result.
        /// </summary>
        public static Quaternion CreateFromYawPitchRoll(Vector3 up, float yaw, Vector3 right, float pitch, Vector3 forward, float roll)
        {
            Quaternion yawRotation = Quaternion.CreateFromAxisAngle(up, yaw);
            yawRotation.Normalize();

            Quaternion pitchRotation = Quaternion.CreateFromAxisAngle(right, pitch);
            pitchRotation.Normalize();

            Quaternion rollRotation = Quaternion.CreateFromAxisAngle(forward, roll);
            rollRotation.Normalize();

            Quaternion rotation = (yawRotation * pitchRotation) * rollRotation;
            rotation.Normalize();

            return rotation;
        }

        /// <summary>
        /// target and up are passed by ref and are overwritten with their rotated values, so
        /// callers see them changed after the call.
        /// </summary>
        public static Matrix GetViewMatrix(ref Vector3 position, ref Vector3 target, ref Vector3 up, float yaw, float pitch, float roll)
        {
            Vector3 forward = target - position;
            // right is forward crossed with up and serves as the pitch axis.
            Vector3 right = Vector3.Cross(forward, up);

            Quaternion rotation = Camera.CreateFromYawPitchRoll(up, yaw, right, pitch, forward, roll);

            target = position + Vector3.Transform(forward, rotation);
            up = Vector3.Transform(up, rotation);

            return Matrix.CreateLookAt(position, target, up);
        }

        public Vector3 GetBattleGround(TEA.Map map)
        {

            // Takes the map centre on X and Z, then sets Y to the terrain height there plus
            // terrainBumpiness.
            Vector3 playerBattlePosition = new Vector3(map.size.X / 2f, 0, map.size.Z / 2f);

            playerBattlePosition.Y = map.terrainBumpiness + map.height_info.GetHeight(playerBattlePosition);

            return playerBattlePosition;
 
        }

        public Vector3 GetBattleCamera(TEA.Map map)
        {
            Vector3 playerBattlePosition = new Vector3(map.size.X / 2f, 0, map.size.Z / 2f);

            // Adds staticBattle and half of map.size on every axis, Y included, plus the terrain
            // height at the centre. A map 512 wide and deep puts the camera at X 256 and Z 506.
            Vector3 playerBattleCamera =
                this.staticBattle + (map.size / 2f) +
                new Vector3(0, map.terrainBumpiness +
                    map.height_info.GetHeight(playerBattlePosition), 0);

            return playerBattleCamera;
        }
    }
}
