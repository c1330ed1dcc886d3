using UnityEngine;

public class SpriteFactory : MonoBehaviour {
    public GameObject spriteMesh;

    /// <summary>
    /// Width and height go to the X and Z scale with Y kept at 1, so spriteMesh lies flat in the XZ
    /// plane. Every call makes a new Material.
    /// </summary>
    public GameObject CreateSprite(Texture2D texture, float width, float height) {
        GameObject spriteObject = Instantiate(spriteMesh) as GameObject;
        spriteObject.name = "Sprite_" + texture.name;

        // find the correct shader for the material
        Shader shader = Shader.Find("Unlit/TintedTexture");

        // create the material and assign the texture
        Material material = new Material(shader);
        material.mainTexture = texture;

        // scale the sprite accordingly
        spriteObject.transform.localScale = new Vector3(width, 1.0f, height);

        // apply the material to the object
        spriteObject.GetComponent<Renderer>().material = material;
        return spriteObject;
    }
}
