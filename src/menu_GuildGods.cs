/*
 * Shows the guild gods as live 3D models, each drawn by its own village camera into a render
 * texture on a raw image. Setup hides the canvas, initializes the list items and starts loading
 * one model per titanValues entry. At the end of the frame it sizes the textures to the image
 * rects and turns the cameras on. The canvas appears once every model has loaded. Closing destroys
 * the models, unloads them by id and turns the cameras off, while choosing a god closes this menu
 * and passes the id to the guild hub if the hub is open.
 */
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_GuildGods : GameMenu, IGameMenu
{
    [System.Serializable]
    public class PositionData
    {
        public int id;
        public Vector3 pos;
        public Vector3 rot;
    }

    /// <summary>
    /// Parallel to godListItems and the village's guild god cameras: entry i is placed for camera i
    /// and pairs with list item i.
    /// </summary>
    public PositionData[] titanValues;
    public RectTransform[] rawImageRects;

    public RawImage[] rawImages;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Models delivered by the loader callbacks, destroyed on close.
    /// </summary>
    private List<GameObject> loadedGods = new List<GameObject>();
    public List<GodListItem> godListItems = new List<GodListItem>();

    public void ChooseTitanClick(int id)
    {
        // The menu closes before the hub is told, and the id is dropped if the hub is not open.
        CloseMenu();

        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub))
        {
            menu_GuildHub menu = VillageManager.Instance.GetMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub);
            menu.LoadTitan(id);
        }
    }

    private IEnumerator WaitAFrame()
    {
        // Waiting for the end of the frame gives the UI layout a chance to run before the rect
        // sizes are read.
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < VillageManager.Instance.guildGodCameras.Length; i++)
        {
            Camera cam = VillageManager.Instance.guildGodCameras[i];
            Debug.Log("width = " + rawImageRects[i].rect.width + " height = " + rawImageRects[i].rect.height);
            if (cam.targetTexture != null)
            {
                // Any earlier texture is released before a new one replaces it, since each Setup
                // makes fresh textures.
                cam.targetTexture.Release();
            }
            // Sizes are truncated to whole pixels, with a 24-bit depth buffer. rawImageRects and
            // rawImages must be at least as long as the camera array.
            cam.targetTexture = new RenderTexture((int)rawImageRects[i].rect.width, (int)rawImageRects[i].rect.height, 24);
            rawImages[i].texture = cam.targetTexture;
        }
        VillageManager.Instance.SetGuildGodCameras(true);
    }

    public void Setup(bool create, int currentSelected)
    {
        // Kept transparent until every model callback has arrived.
        canvasGroup.alpha = 0;
        StartCoroutine(WaitAFrame());

        float scale = 1f;
        int modelLoadCount = 0;
        for (int i = 0; i < titanValues.Length; i++)
        {
            PositionData positionData = titanValues[i];
            if (create)
            {
                godListItems[i].Initialize(currentSelected, GodListItem.State.chooseTitan);
            }
            else
            {
                godListItems[i].Initialize(currentSelected, GodListItem.State.selectTitan);
            }

                int capture = i;
                // The position's id is also the id later passed to Unload3DModel.
                MenuModelLoader.Load3DModel(positionData.id, null, positionData.pos, Quaternion.Euler(positionData.rot),
                                        1, VillageManager.Instance.guildGodCameras[capture], gameObject, delegate (GameObject go)
                                        {
                                            // A null result is not counted, so the canvas stays
                                            // transparent and the small load stays up until every
                                            // model has loaded.
                                            if (go)
                                            {
                                                Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"), true);
                                                loadedGods.Add(go);

                                                go.transform.localScale = new Vector3(scale, scale, scale);
                                                modelLoadCount++;
                                                // For example, with three titan entries the third
                                                // successful callback reveals the canvas.
                                                if (modelLoadCount == titanValues.Length)
                                                {
                                                    canvasGroup.alpha = 1;
                                                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                                                }
                                            }
                                        });
        }
    }

    public void Close()
    {
        CloseMenu();
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        // Models are destroyed here and then released from the loader by id.
        foreach (GameObject go in loadedGods)
        {
            Destroy(go);
        }
        loadedGods.Clear();

        for (int i = 0; i < titanValues.Length; i++)
        {
            MenuModelLoader.Unload3DModel(titanValues[i].id);
        }
        VillageManager.Instance.SetGuildGodCameras(false);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
