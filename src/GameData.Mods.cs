/*
 * Builds cosmetic items from PNG files found under the "mods" folder of the save path, plus a few
 * small lookup, parsing and trigonometry helpers. AddMods walks a fixed set of sub-folders (hats,
 * beards, hair/female, hair/male, glasses, earrings, necklace, shoes, clothes). It cuts each
 * decoded image into sprites with a layout fixed per folder and stores them in
 * SpriteReferences.ExtraSpritePaths (clothing masks go to TextureReferences). Each image also
 * becomes one BaseItem, passed to BaseItem.AddItem and kept in _moddedItems. Sprite keys are the
 * file's path relative to the save path, mostly with a ">n" slice suffix, and each item's Values
 * point at those same keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Loads every supported mod image in one pass; if the "mods" folder does not exist, nothing is
    /// read and _moddedItems is not reassigned, so it keeps whatever it held before (possibly
    /// null). File read errors are not caught here, so one unreadable file stops the rest of the
    /// scan.
    /// </summary>
    internal void AddMods()
    {
        // The mods folder sits directly inside the save folder; every later relative path is
        // computed against this same save path.
        var modPath = Path.Combine(FarmSceneManager.GetSavePath(), "mods");
        if (Directory.Exists(modPath))
        {
            // A fresh list is created whenever the mods folder exists, even if no sub-folder
            // yields an item, so callers then see an empty list rather than the previous one.
            _moddedItems = new List<SocialSimulator.Data.BaseItem>();


            var cosmeticMods = Path.Combine(modPath, "cosmetics");
            if (Directory.Exists(cosmeticMods))
            {
                var hatMods = Path.Combine(cosmeticMods, "hats");
                if (Directory.Exists(hatMods))
                {
                    // GetFiles is not recursive: only PNG files placed directly in the hats folder
                    // are picked up, and nested folders are ignored.
                    foreach (string hat in Directory.GetFiles(hatMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hat);
                        // The 2x2 size is a placeholder; LoadImage replaces it with the decoded
                        // image's real size, and returns false for bytes it cannot decode, in
                        // which case the file is skipped without any message.
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            // MakeRelativeUri yields a forward-slash, URI-escaped path, e.g. save
                            // path "C:/Save/" and file "C:/Save/mods/cosmetics/hats/Cap.png" give
                            // "mods/cosmetics/hats/Cap.png" (a space would appear as "%20").
                            // Whether the last folder of the save path is included depends on the
                            // save path ending with a separator.
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hat)).ToString();

                            // The image is split into two equal halves: left half is the front
                            // view, right half the back view. For a 64x32 image, front is
                            // Rect(0,0,32,32) and back is Rect(32,0,32,32); with an odd width the
                            // integer division drops the last column from both halves.
                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            // Keys ">0" (front) and ">1" (back) are the strings the item's Values
                            // refer to below, so both sides must use the same suffixes.
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            // The Id comes from seeding System.Random with the relative path's
                            // hash and taking its first value, so the same path string yields the
                            // same Id within one run; the name is the file name without extension,
                            // and the price is stored as the string "1".
                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Hat", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontHat", $@"{relativePath}>0" },
                                    { "CosmeticBackHat", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            // The item is registered through BaseItem.AddItem and also remembered
                            // in _moddedItems, so the mod items can be found again as a group.
                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Beards use the same two-half front/back layout as hats; the only differences are
                // the slot keys and the tag list, which carries "Male" but not "Female".
                var beardMods = Path.Combine(cosmeticMods, "beards");
                if (Directory.Exists(beardMods))
                {
                    foreach (string beard in Directory.GetFiles(beardMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(beard);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(beard)).ToString();

                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Beard", "Sellable", "Male" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontBeard", $@"{relativePath}>0" },
                                    { "CosmeticBackBeard", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Female hair uses the two-half layout but sets the pivot to (0.53, 0.63) instead
                // of the centre, which moves where the sprite sits relative to its anchor.
                var hairModsFemale = Path.Combine(cosmeticMods, "hair", "female");
                if (Directory.Exists(hairModsFemale))
                {
                    foreach (string hair in Directory.GetFiles(hairModsFemale, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hair);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hair)).ToString();

                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 2, t.height), new Vector2(.53f, .63f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height), new Vector2(.53f, .63f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Hair", "Sellable", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontHair", $@"{relativePath}>0" },
                                    { "CosmeticBackHair", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Male hair uses the same keys as female hair but keeps a centred pivot and is
                // tagged "Male" only.
                var hairModsMale = Path.Combine(cosmeticMods, "hair", "male");
                if (Directory.Exists(hairModsMale))
                {
                    foreach (string hair in Directory.GetFiles(hairModsMale, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hair);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hair)).ToString();

                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Hair", "Sellable", "Male" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontHair", $@"{relativePath}>0" },
                                    { "CosmeticBackHair", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Glasses follow the hat layout exactly, with glasses slot keys and both gender
                // tags.
                var glasseMods = Path.Combine(cosmeticMods, "glasses");
                if (Directory.Exists(glasseMods))
                {
                    foreach (string hat in Directory.GetFiles(glasseMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hat);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hat)).ToString();

                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height), new Vector2(0.5f, .5f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Glasses", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontGlasses", $@"{relativePath}>0" },
                                    { "CosmeticBackGlasses", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Earring images use a three-column layout rather than two halves.
                var earringMods = Path.Combine(cosmeticMods, "earrings");
                if (Directory.Exists(earringMods))
                {
                    foreach (string hat in Directory.GetFiles(earringMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hat);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hat)).ToString();

                            // The preview covers the left two thirds: for a 96x64 image width is
                            // 96/3*2 = 64; for a width of 100 it is 33*2 = 66 because the division
                            // happens first.
                            var width = t.width / 3 * 2;
                            Sprite sprite = Sprite.Create(t, new Rect(0, 0, width, t.height), new Vector2(0.5f, .5f));

                            // The worn sprite is the upper half of the right third, since Unity
                            // rects start at the bottom-left; for 96x64 it is Rect(64,32,32,32).
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 3 * 2, t.height / 2, t.width / 3, t.height / 2), new Vector2(0.5f, .5f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = sprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = backSprite;

                            // All three worn slots (two front, one back) use the same ">1" sprite,
                            // while only "Image" uses the larger ">0" preview.
                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Earrings", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontEarrings", $@"{relativePath}>1" },
                                    { "CosmeticFrontEarrings2", $@"{relativePath}>1" },
                                    { "CosmeticBackEarrings", $@"{relativePath}>1" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Necklace images use three slices: the left half is the preview and the right
                // half is split vertically into front and back.
                var necklaceMods = Path.Combine(cosmeticMods, "necklace");
                if (Directory.Exists(necklaceMods))
                {
                    foreach (string hat in Directory.GetFiles(necklaceMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hat);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hat)).ToString();

                            // For a 64x64 image the preview is Rect(0,0,32,64).
                            var width = t.width / 2;
                            Sprite sprite = Sprite.Create(t, new Rect(0, 0, width, t.height), new Vector2(0.5f, .5f));

                            // Upper-right quarter (y starts at half the height because Unity rects
                            // grow upward); for 64x64 this is Rect(32,32,32,32), stored as ">1".
                            Sprite frontSprite = Sprite.Create(t, new Rect(t.width / 2, t.height / 2, t.width / 2, t.height / 2), new Vector2(0.5f, .5f));

                            // Lower-right quarter, Rect(32,0,32,32) for 64x64, stored as ">2" and
                            // used for the back slot.
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 2, 0, t.width / 2, t.height / 2), new Vector2(0.5f, .5f));
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = sprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>2"] = backSprite;

                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Necklace", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontNecklace", $@"{relativePath}>1" },
                                    { "CosmeticBackNecklace", $@"{relativePath}>2" },
                                    { "Image", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Shoe images are not sliced: the whole texture becomes one sprite.
                var shoeMods = Path.Combine(cosmeticMods, "shoes");
                if (Directory.Exists(shoeMods))
                {
                    foreach (string hat in Directory.GetFiles(shoeMods, "*.png"))
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(hat);
                        Texture2D t = new Texture2D(2, 2);
                        if (t.LoadImage(byteTexture))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(hat)).ToString();

                            Sprite sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, .5f));

                            // Unlike the other folders, the key has no ">n" suffix, so the Values
                            // below must use the bare relative path.
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}"] = sprite;

                            // All four shoe slots and the preview share the same sprite, so left
                            // and right, front and back look identical.
                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Shoes", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "CosmeticFrontShoeLeft", $@"{relativePath}" },
                                     { "CosmeticFrontShoeRight", $@"{relativePath}" },
                                      { "CosmeticBackShoeLeft", $@"{relativePath}" },
                                       { "CosmeticBackShoeRight", $@"{relativePath}" },
                                    { "Image", $@"{relativePath}" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }

                // Clothes need a companion mask image next to each texture.
                var clothesMods = Path.Combine(cosmeticMods, "clothes");
                if (Directory.Exists(clothesMods))
                {
                    // Files are excluded when their full path contains "Mask" (a case-sensitive
                    // test on the whole path string), which keeps the mask files themselves from
                    // being treated as clothes.
                    foreach (string clothes in Directory.GetFiles(clothesMods, "*.png").Where(path => !path.Contains("Mask")).ToArray())
                    {
                        byte[] byteTexture = System.IO.File.ReadAllBytes(clothes);
                        // The mask is expected at "<same folder>/<name>Mask.png"; if it is absent,
                        // ReadAllBytes throws and nothing here catches it.
                        byte[] byteMask = System.IO.File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(clothes), Path.GetFileNameWithoutExtension(clothes) + "Mask.png"));

                        Texture2D t = new Texture2D(2, 2);
                        Texture2D maskTexture = new Texture2D(2, 2);

                        // Both images must decode; if either fails, neither is registered and no
                        // item is created.
                        if (t.LoadImage(byteTexture) && maskTexture.LoadImage(byteMask))
                        {
                            var relativePath = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(clothes)).ToString();
                            // Built from the same mask file path as above, so the key in
                            // TextureReferences matches the mask entries in the item's Values.
                            var relativePathMask = (new Uri(FarmSceneManager.GetSavePath())).MakeRelativeUri(new Uri(Path.Combine(Path.GetDirectoryName(clothes), Path.GetFileNameWithoutExtension(clothes) + "Mask.png"))).ToString();

                            // The main texture is cut into three equal columns: left for the arms
                            // (pivot 0.34, 0.74), middle for the front body, right for the back
                            // body; for a 96-wide image each column is 32 pixels.
                            Sprite frontSprite = Sprite.Create(t, new Rect(0, 0, t.width / 3, t.height), new Vector2(0.34f, .74f));
                            // Despite the name, this slice is taken from the main texture, not
                            // from maskTexture.
                            Sprite maskFrontSprite = Sprite.Create(t, new Rect(t.width / 3, 0, t.width / 3, t.height), new Vector2(0.5f, .5f));
                            Sprite backSprite = Sprite.Create(t, new Rect(t.width / 3 * 2, 0, t.width / 3, t.height), new Vector2(0.5f, .5f));
                            // The mask is stored whole, without slicing or a suffix, as a texture
                            // rather than a sprite.
                            TextureReferences[relativePathMask] = maskTexture;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>0"] = frontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>1"] = maskFrontSprite;
                            SpriteReferences.ExtraSpritePaths[$@"{relativePath}>2"] = backSprite;

                            // All four arm slots reuse the left-column sprite ">0" with the
                            // "_Palette" skin, the shared mask and the TwoWithMask material; the
                            // UI front and back images also use ">0" but with the UI material and
                            // fixed position and rotation values kept as strings, while "Image"
                            // shows the middle column ">1".
                            var item = new SocialSimulator.Data.BaseItem
                            {
                                Name = System.IO.Path.GetFileNameWithoutExtension(relativePath),
                                Id = new System.Random(relativePath.GetHashCode()).Next(),
                                Tags = new List<string> { "Cosmetic", "Clothing", "Clothes", "Sellable", "Male", "Female" },
                                Values = new Dictionary<string, string>
                                {
                                    { "BackImagePositionX", "-18.8" },
                                    { "BackImagePositionY", "29.39998" },
                                    { "BackImageRotationZ", "-54.267" },
                                    { "FrontImagePositionX", "20.19988" },
                                     { "FrontImagePositionY", "27.6" },
                                    { "CosmeticFrontBody", $@"{relativePath}>1" },
                                    { "CosmeticBackBody", $@"{relativePath}>2" },
                                    { "CosmeticFrontArmLeft", $@"{relativePath}>0" },
                                    { "CosmeticFrontArmLeftSkin", "_Palette" },
                                    { "CosmeticFrontArmLeftMask", $@"{relativePathMask}" },
                                    { "CosmeticFrontArmLeftMaterial", "Character/Materials/TwoWithMask.mat" },
                                    { "CosmeticFrontArmRight", $@"{relativePath}>0" },
                                    { "CosmeticFrontArmRightSkin", "_Palette" },
                                    { "CosmeticFrontArmRightMask", $@"{relativePathMask}" },
                                    { "CosmeticFrontArmRightMaterial", "Character/Materials/TwoWithMask.mat" },
                                    { "CosmeticBackArmLeft", $@"{relativePath}>0" },
                                    { "CosmeticBackArmLeftSkin", "_Palette" },
                                    { "CosmeticBackArmLeftMask", $@"{relativePathMask}" },
                                    { "CosmeticBackArmLeftMaterial", "Character/Materials/TwoWithMask.mat" },
                                    { "CosmeticBackArmRight", $@"{relativePath}>0" },
                                    { "CosmeticBackArmRightSkin", "_Palette" },
                                    { "CosmeticBackArmRightMask", $@"{relativePathMask}" },
                                    { "CosmeticBackArmRightMaterial", "Character/Materials/TwoWithMask.mat" },
                                    { "Image", $@"{relativePath}>1" },
                                    { "BackImageSkin", "_Palette" },
                                    { "BackImageMask", $@"{relativePathMask}" },
                                    { "BackImageMaterial", "Character/Materials/TwoWithMaskUI.mat" },
                                    { "BackImage", $@"{relativePath}>0" },
                                    { "FrontImageSkin", "_Palette" },
                                    { "FrontImageMask", $@"{relativePathMask}" },
                                    { "FrontImageMaterial", "Character/Materials/TwoWithMaskUI.mat" },
                                    { "FrontImage", $@"{relativePath}>0" },
                                    { "Price", "1" }
                                },
                                BaseStats = new Dictionary<string, long>()
                            };

                            // Registered and recorded the same way as the other cosmetic types.
                            SocialSimulator.Data.BaseItem.AddItem(item);
                            _moddedItems.Add(item);

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the id is in the achievement record's FishCaught collection.
    /// </summary>
    public bool HasCaughtFish(long id) => _achievementData.FishCaught.Contains(id);
    /// <summary>
    /// True when the id is in the achievement record's Cooked collection.
    /// </summary>
    public bool HasCookedRecipe(long id) => _achievementData.Cooked.Contains(id);
    /// <summary>
    /// long.TryParse returns false for null, non-numeric or out-of-range text, and that case yields
    /// the default: "42" gives 42, "abc" or "99999999999999999999" gives -1 unless another default
    /// is passed.
    /// </summary>
    public long ParseOrDefault(string s, long defaultValue = -1)
    {
        long result;
        return long.TryParse(s, out result) ? result : defaultValue;
    }
    /// <summary>
    /// Converts degrees to radians as Degrees/360*2π before calling Mathf.Sin: 90 gives 0.25*2π =
    /// π/2, so the result is 1 (within float precision).
    /// </summary>
    public static float SinDegrees(float Degrees)
    {
        return Mathf.Sin(Degrees / 360 * 2 * Mathf.PI);
    }
    /// <summary>
    /// Same degree-to-radian conversion as SinDegrees: 180 gives π, so the result is -1 and 90
    /// gives approximately 0.
    /// </summary>
    public static float CosDegrees(float Degrees)
    {
        return Mathf.Cos(Degrees / 360 * 2 * Mathf.PI);
    }
}
