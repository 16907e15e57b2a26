/*
 * Keeps the list of cut outlines drawn on the pumpkin, one of which is selected for editing, and
 * turns mouse positions into point additions, removals and highlights. Each frame, Update
 * recolours the selected outline and sets canDelete, canInsert and canMove from the distances
 * between the mouse and its points or segments; click then edits that outline. Saving and loading
 * go through game.storageManager. With no connected device, the matching Finish method is stored
 * as SpecificCallback and the device prompt runs; otherwise that method is called at once with
 * null. Saving may first load the stored name list and resume afterwards, and loading rebuilds the
 * outlines and retriangulates the pumpkin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace PumpkinCarving
{
    //controls what the mouse is doing
    public class Cutter
    {

        /// <summary>
        /// Largest UV distance from a segment at which a new point can be inserted, compared with
        /// getDistance on game.worldUV.
        /// </summary>
        public const float insertLength = .5f;
        /// <summary>
        /// Largest world distance from a point at which it can be moved. It exceeds removeLength,
        /// so every point checkDelete accepts is accepted by checkMove too.
        /// </summary>
        public const float moveLength = 1.6f;
        /// <summary>
        /// checkDelete compares this with plain distance, while click compares it with squared
        /// distance, so a click removes only points within about 1.22 units.
        /// </summary>
        public const float removeLength = 1.5f;
        /// <summary>
        /// Index into cutouts of the outline being edited. It is set through CurrentSegment so the
        /// active flags stay consistent, except where the list is rebuilt or found empty.
        /// </summary>
        private int currentSegment;
        public List<Cutout> cutouts = new List<Cutout>();
        /// <summary>
        /// Outline index and segment index nearest the mouse at the last Update, or -1 when none
        /// was found.
        /// </summary>
        private int highlightSegment, highlightA;
        public CutMode cutMode;
        /// <summary>
        /// Smallest segment distance found by the last Update or checkInsert.
        /// </summary>
        private float lineDist;
        private Game1 game;
        public bool canDelete, canMove, canInsert;
        public CutterData cutData;
        /// <summary>
        /// Holds the bare name while Save waits for the name list, then the name with .crv once the
        /// save goes ahead.
        /// </summary>
        private string saveName;
        /// <summary>
        /// Set when Save had to load the name list first; FinishLoadFilenames clears it and resumes
        /// the save.
        /// </summary>
        private bool saveAfterFilenames;
        /// <summary>
        /// Save asks before replacing a listed name only while this is true; when it is false, a
        /// listed name is written over without a prompt.
        /// </summary>
        public bool loadedFilenames;
        private string loadName;
        /// <summary>
        /// Segment index chosen by the last checkInsert or checkInsert2.
        /// </summary>
        public int insertSegment;
        public Cutter(Game1 g)
        {
            game = g;
            cutouts = new List<Cutout>();
            // Starts with one empty outline so cutouts[0] exists. Going through the CurrentSegment
            // property marks that outline active.
            cutouts.Add(new Cutout(g));
            CurrentSegment = 0;
        }

        /// <summary>
        /// Continues the save of an already listed name once the replace question is answered.
        /// </summary>
        public void finishSaveMessagebox(IAsyncResult result)
        {
            // EndShowMessageBox gives the index of the pressed button, where 0 is the replace
            // option, or null when the box is dismissed. Only a confirmed replace continues.
            int? returned = Guide.EndShowMessageBox(result);
            if (returned.GetValueOrDefault() == 0 && returned != null)
            {
                game.storageManager.saving = true;
                // Same device routing as the end of Save, run here because Save returned early to
                // wait for the answer.
                if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
                {
                    game.storageManager.PromptForDevice();
                    game.storageManager.SpecificCallback = new AsyncCallback(FinishSave);
                }
                else
                {
                    FinishSave(null);
                }
            }
        }
        /// <summary>
        /// For example, Save("Jack", false) with no names in memory stores "Jack" and loads the
        /// list. It then continues as Save("Jack", true), which writes Jack.crv and lists that
        /// name.
        /// </summary>
        public void Save(string name, bool skipFilenameCheck)//adds .crv
        {
            if (!skipFilenameCheck)
            {
                if (game.filenames.filenames.Count == 0)
                {
                    // loadedFilenames is set so the overwrite prompt applies when the save
                    // resumes.
                    loadedFilenames = true;
                    saveAfterFilenames = true;
                    saveName = name;
                    LoadFilenames();
                    return;
                }
            }
            saveName = name + ".crv";
            if (!game.filenames.filenames.Contains(saveName))
            {
                game.filenames.filenames.Add(saveName);
            }
            else if(loadedFilenames)
            {
                //if file already exists, want to ask the player if it is okay to override it and wait until after to save.
                List<string> buttons = new List<string>();
                buttons.Add("Yes, Replace it.");
                buttons.Add("No, Keep the old one");
                // Showing a message box while the guide is visible throws, so this waits until the
                // guide closes.
                while (Guide.IsVisible)
                {
                }
                // The save stops here, and finishSaveMessagebox carries it on if the player picks
                // the first button.
                Guide.BeginShowMessageBox("Carving Exists", "A Carving with this name already exists. Do you want to replace it?", buttons, 0, MessageBoxIcon.Warning, finishSaveMessagebox, null);
                return;
            }
            // Reset so that a later save of a listed name prompts again only after another name
            // list load.
            loadedFilenames = false;
            game.storageManager.saving = true;
            // Without a connected device the save is deferred: the prompt runs and FinishSave is
            // called back once a device is chosen.
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                game.storageManager.PromptForDevice();
                game.storageManager.SpecificCallback = new AsyncCallback(FinishSave);
            }
            else
            {
                FinishSave(null);
            }
        }

        /// <summary>
        /// Writes only the name list to pumpkinFilenames.crv, with the same space check and
        /// container steps as FinishSave.
        /// </summary>
        public void FinishSaveFilenames(IAsyncResult result)
        {
            game.storageManager.showDeviceSelector = false;
            game.storageManager.SpecificCallback = null; //to prevent this from being called twice or too often
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                game.storageManager.deviceSelectorCallback(result);
            }
            //convert cutouts to CutterData
            if (cutData.cutouts == null)
            {
                cutData.cutouts = new List<CutoutData>();
            }
            cutData.cutouts.Clear();
            for (int a = 0; a < cutouts.Count; a++)
            {
                cutData.cutouts.Add(cutouts[a].getCutoutData());
            }
            FileStream fs = null;
            StorageContainer container = null;
            try
            {

                int pointcount = 0;
                for (int a = 0; a < cutData.cutouts.Count; a++)
                {
                    pointcount += cutData.cutouts[a].points.Count;
                }

                int spaceneeded = 4 + (pointcount * 4) * 3 + ((pointcount * 4) * 2);

                for (int a = 0; a < game.filenames.filenames.Count; a++)
                {
                    spaceneeded += 1 * 2 * (game.filenames.filenames[a].Length);
                }


                if ((game.storageManager.CheckSpace(spaceneeded)))
                {

                    container = game.storageManager.Device.OpenContainer("PumpkinChop2");
                    string filename = Path.Combine(container.Path, "pumpkinFilenames.crv");
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    fs = File.Create(filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(PumpkinFilenames));
                    serializer.Serialize(fs, game.filenames);
                    //it really opens a storage container instead of creating a new one.
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            // The stream and container are closed after the try so they are released even when
            // writing throws.
            if (fs != null)
            {
                fs.Close();
            }
            if (container != null)
            {
                container.Dispose();
            }
            // Cleared whether or not the write succeeded.
            game.storageManager.saving = false;
        }
        /// <summary>
        /// Writes the outlines to saveName and then rewrites the name list, so a name newly added
        /// by Save is stored together with its carving.
        /// </summary>
        public void FinishSave(IAsyncResult result)
        {
            game.storageManager.showDeviceSelector = false;
            //prevents repeats of loading from being attempted
            game.storageManager.SpecificCallback = null; //to prevent this from being called twice or too often
            // If the device is still not connected, the callback result goes to the storage
            // manager's selector handler before the write is tried.
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                game.storageManager.deviceSelectorCallback(result);
            }
            //convert cutouts to CutterData
            if (cutData.cutouts == null)
            {
                cutData.cutouts = new List<CutoutData>();
            }
            // Cleared and refilled from the live outlines on every save, so repeated saves do not
            // pile up old entries.
            cutData.cutouts.Clear();
            for (int a = 0; a < cutouts.Count; a++)
            {
                cutData.cutouts.Add(cutouts[a].getCutoutData());
            }
            FileStream fs = null;
            StorageContainer container = null;
            try
            {

                int pointcount = 0;
                for (int a = 0; a < cutData.cutouts.Count; a++)
                {
                    pointcount += cutData.cutouts[a].points.Count;
                }

                // The space estimate is 4, plus 20 per point, plus 2 per name character. For 15
                // points and one 8-character name: 4 + 180 + 120 + 16 = 320.
                int spaceneeded = 4 + (pointcount * 4) * 3 + ((pointcount * 4) * 2);

                for (int a = 0; a < game.filenames.filenames.Count; a++)
                {
                    spaceneeded += 1 * 2 * (game.filenames.filenames[a].Length);
                }


                // When CheckSpace refuses, neither file is written and no message is shown.
                if ((game.storageManager.CheckSpace(spaceneeded)))
                {

                    container = game.storageManager.Device.OpenContainer("PumpkinChop2");
                    string filename = Path.Combine(container.Path, saveName);
                    // An earlier file with the same name is removed so the new XML replaces it
                    // whole.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    fs = File.Create(filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(CutterData));
                    serializer.Serialize(fs, cutData);
                    // Closed before fs is reused for the name list; the close after the try
                    // handles the second stream or a failure partway through.
                    fs.Close();
                    filename = Path.Combine(container.Path, "pumpkinFilenames.crv");
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    fs = File.Create(filename);

                    serializer = new XmlSerializer(typeof(PumpkinFilenames));
                    serializer.Serialize(fs, game.filenames);
                    //it really opens a storage container instead of creating a new one.
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            if (fs != null)
            {
                fs.Close();
            }
            if (container != null)
            {
                // Disposing the container ends this access to the device, and it runs only after
                // the streams are closed.
                container.Dispose();
            }
            game.storageManager.saving = false;
        }
        /// <summary>
        /// Reads the carving stored under name, which includes .crv, and rebuilds the outlines,
        /// routing through the device prompt as Save does.
        /// </summary>
        public void Load(string name)
        {
            game.storageManager.loading = true;
            loadName = name;
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                //needed bc if we prompt for device, it doesn't update the save headers
                game.storageManager.SpecificCallback = new AsyncCallback(FinishLoad);
                game.storageManager.PromptForDevice();
            }
            else
            {
                FinishLoad(null);
            }
        }
        public void FinishLoad(IAsyncResult result)
        {
            game.storageManager.showDeviceSelector = false;
            game.storageManager.SpecificCallback = null;
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                game.storageManager.deviceSelectorCallback(result);
            }
            // A null result means the call came straight from Load; otherwise the device prompt
            // must have completed with a device chosen.
            if ((result == null || result.IsCompleted) && game.storageManager.Device != null)
            {
                bool restart = false;
                StorageContainer container = game.storageManager.Device.OpenContainer("PumpkinChop2");
                string filename = Path.Combine(container.Path, loadName);
                // A missing or unreadable file is not treated as an error: restart replaces
                // cutData with an empty carving, which clears the outlines.
                if (File.Exists(filename))
                {
                    FileStream fs = null;
                    try
                    {
                        // Open the file.
                        fs = File.Open(filename, FileMode.Open);
                        // Deserialize the file.
                        XmlSerializer serializer = new XmlSerializer(typeof(CutterData));
                        cutData = (CutterData)serializer.Deserialize(fs);
                    }
                    catch (Exception)
                    {
                        restart = true;
                    }

                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                else
                {
                    restart = true;
                }
                container.Dispose();
                if (restart)
                {
                    //make new data, nothing was there.
                    cutData = new CutterData();
                    cutData.cutouts = new List<CutoutData>();
                    cutData.pumpkinID = 0;
                }
                // Rebuilds cutouts from cutData and retriangulates, for a loaded carving and an
                // empty one alike.
                processCutterData();
                
            }
            game.storageManager.loading = false;

            if (game.needToSaveFilenames)
            {
                game.needToSaveFilenames = false;
                //save as default, id should exist in filenames.
                if (game.currentLoad < game.filenames.filenames.Count)
                {
                    // Saves the loaded carving back under its own listed name. Substring drops the
                    // last 4 characters, the .crv that Save adds again, so Jack.crv becomes Jack
                    // and is written as Jack.crv.
                    Save(game.filenames.filenames[game.currentLoad].Substring(0, game.filenames.filenames[game.currentLoad].Length - 4), false);
                }
            }
        }
        /// <summary>
        /// Reads the stored name list into game.filenames, routing through the device prompt as
        /// Load does.
        /// </summary>
        public void LoadFilenames()
        {
            game.storageManager.loading = true;
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                //needed bc if we prompt for device, it doesn't update the save headers
                game.storageManager.SpecificCallback = new AsyncCallback(FinishLoadFilenames);
                game.storageManager.PromptForDevice();
            }
            else
            {
                FinishLoadFilenames(null);
            }
        }
        public void FinishLoadFilenames(IAsyncResult result)
        {
            // Names already in memory are copied first because the read below replaces
            // game.filenames; they are merged back afterwards.
            List<string> oldFiles = new List<string>();
            if (game.filenames.filenames.Count > 0){
                for (int a = 0; a < game.filenames.filenames.Count; a++)
                {
                    oldFiles.Add(game.filenames.filenames[a]);
                }
            }
            game.storageManager.showDeviceSelector = false;
            game.storageManager.SpecificCallback = null; //to prevent this from being called twice or too often
            if (game.storageManager.Device == null || !game.storageManager.Device.IsConnected)
            {
                game.storageManager.deviceSelectorCallback(result);
            }
            if (result == null || result.IsCompleted)
            {
                // Nothing is read unless a device is connected. If none is, a save waiting on the
                // list does not run and saveAfterFilenames stays set.
                if (game.storageManager.Device != null && game.storageManager.Device.IsConnected)
                {
                    bool restart = false;
                    try
                    {
                        StorageContainer container = game.storageManager.Device.OpenContainer("PumpkinChop2");
                        string filename = Path.Combine(container.Path, "pumpkinFilenames.crv");
                        if (File.Exists(filename))
                        {
                            FileStream fs = null;
                            try
                            {
                                // Open the file.
                                fs = File.Open(filename, FileMode.Open);
                                // Deserialize the file.
                                XmlSerializer serializer = new XmlSerializer(typeof(PumpkinFilenames));
                                game.filenames = (PumpkinFilenames)serializer.Deserialize(fs);
                            }
                            catch (Exception)
                            {
                                restart = true;
                            }

                            if (fs != null)
                            {
                                fs.Close();
                            }
                        }
                        else
                        {
                            restart = true;
                        }
                        container.Dispose();
                        if (restart)
                        {
                            //make new data, nothing was there.
                            game.filenames = new PumpkinFilenames();
                            game.filenames.filenames = new List<string>();
                        }
                        // In-memory names missing from the loaded list are added after the loaded
                        // ones, so memory [A.crv] and disk [B.crv] give [B.crv, A.crv].
                        if (oldFiles.Count > 0)
                        {
                            for (int a = 0; a < oldFiles.Count; a++)
                            {
                                if (!game.filenames.filenames.Contains(oldFiles[a]))
                                {
                                    game.filenames.filenames.Add(oldFiles[a]);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                    //doesn't need to think about restarting because there will be no save headers
                    if (saveAfterFilenames)
                    {
                        // Cleared before the call, and Save is told to skip the list check, so an
                        // empty list cannot send it back here. saveName still holds the bare name,
                        // and Save adds .crv.
                        saveAfterFilenames = false;
                        Save(saveName, true);
                    }
                }
            }
            game.storageManager.loading = false;
        }

        /// <summary>
        /// Replaces cutouts with outlines built from cutData and retriangulates the pumpkin for
        /// them.
        /// </summary>
        private void processCutterData()
        {
            cutouts.Clear();
            //convert CutterData to cutouts
            int pointcount = 0;
            for (int a = 0; a < cutData.cutouts.Count; a++)
            {
                pointcount += cutData.cutouts[a].points.Count;
            }
            // With no points at all the outline list stays empty; Update then resets its flags,
            // and click adds a fresh outline.
            if (pointcount > 0)
            {
                for (int a = 0; a < cutData.cutouts.Count; a++)
                {
                    Cutout c = new Cutout(game);
                    for (int b = 0; b < cutData.cutouts[a].points.Count; b++)
                    {
                        // Each stored point goes in with its matching uv, so points and uvs must
                        // have equal counts within each outline.
                        c.addPoint(cutData.cutouts[a].points[b], cutData.cutouts[a].uvs[b], true);
                    }
                    // Outlines that yield no segments are dropped, so indexes in cutouts can
                    // differ from those in cutData.
                    if (c.segments.Count > 0)
                    {
                        cutouts.Add(c);
                    }
                }
                for (int a = 0; a < cutouts.Count; a++)
                {
                    // Triangulate gets each kept outline's index in the rebuilt list.
                    game.pumpkin.Triangulate(a);
                }
                // Set directly, bypassing CurrentSegment, so the active flags and camera rotation
                // are left as they are.
                currentSegment = 0;
            }
            else
            {
                game.pumpkin.Triangulate(-1); //just retriangulate in case
            }
            // The UV projection is redrawn only in the showoff and main menu modes.
            if (game.guiMode == GuiMode.Showoff || game.guiMode == GuiMode.MainMenu)
            {
                game.pumpkin.drawUVProjection();
            }
        }

        /// <summary>
        /// With remove true, deletes the point of the selected outline nearest the mouse; otherwise
        /// it appends a point at the mouse's world position and UV.
        /// </summary>
        public void click(bool remove)
        {
            if (remove)
            {
                //find closest point you're clicking on
                int px = -1, py = -1;
                float distanceToClick = float.MaxValue;
                List<Vector3> clickPoints = cutouts[currentSegment].getPoints();
                for(int a = 0; a < clickPoints.Count; a++){

                    // This is a squared distance, compared below with removeLength itself.
                    float dist = (clickPoints[a] - game.worldMouse).LengthSquared();
                    if (dist < distanceToClick)
                    {
                        distanceToClick = dist;
                        px = currentSegment;
                        py = a;
                    }
                }
                if (distanceToClick < removeLength && py != -1)
                {
                    //found index, remove it
                    cutouts[px].removePoint(py);
                    // An outline emptied by the removal is dropped unless it is the only one, and
                    // the selection returns to the first outline. The setter skips deactivating
                    // the old index when that index now lies past the end.
                    if (cutouts[px].segments.Count == 0 && cutouts.Count > 1)
                    {
                        cutouts.RemoveAt(px);
                        CurrentSegment = 0;
                    }
                }

            }
            else
            {
                //stick a point in there
                if (cutouts.Count == 0)
                {
                    // currentSegment is 0 whenever Update has found the list empty, so the new
                    // outline is the one edited.
                    cutouts.Add(new Cutout(game));
                }
                cutouts[currentSegment].addPoint(game.worldMouse, game.worldUV, false);//adds to end
            }
        }

        /// <summary>
        /// True when any point of the selected outline lies within removeLength of the mouse in
        /// world space; it stops at the first such point.
        /// </summary>
        public bool checkDelete()
        {
            if (cutouts.Count == 0 || cutouts[currentSegment].segments.Count == 0)
            {
                return false;
            }
            //find closest point you're clicking on
             
            List<Vector3> clickPoints = cutouts[currentSegment].getPoints();
            for (int a = 0; a < clickPoints.Count; a++)
            {
                float dist;
                Vector3 point = clickPoints[a];
                Vector3.Distance(ref point, ref game.worldMouse, out dist);
                if (dist < removeLength)
                {
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Finds the segment that forms the smallest-area triangle with the mouse UV and reports
        /// whether that area is below 0.005.
        /// </summary>
        public bool checkInsert2()
        {
            if (cutouts.Count == 0 || cutouts[currentSegment].segments.Count == 0)
            {
                return false;
            }
            Vector2 point = game.worldUV;

            Vector2 A, B;

            float smallest = float.MaxValue;

            for (int a = 0; a < cutouts[currentSegment].segments.Count; a++)
            {
                

                // Segments without an end point are skipped.
                if (cutouts[currentSegment].segments[a].end != null)
                {
                    A = cutouts[currentSegment].segments[a].start.uv;
                    B = cutouts[currentSegment].segments[a].end.uv;
                    float a1, b1, c1, s1, f1;
                    a1 = ((point - A).Length());
                    b1 = ((point - B).Length());
                    c1 = ((A - B).Length());
                    // Heron's formula: s is half the perimeter, and the area is the square root of
                    // s(s-a)(s-b)(s-c). For A (0,0), B (1,0) and mouse (0.5,0.1): a = b ≈ 0.51, c
                    // = 1, s ≈ 1.01, and the area is 0.05, half of base 1 times height 0.1.
                    s1 = (a1 + b1 + c1) / 2;
                    f1 = (s1 - a1) * (s1 - b1) * (s1 - c1) * s1;
                    // A mouse point on the line's extension past A or B also gives a small area.
                    // For nearly collinear points, rounding can make the product negative; Sqrt
                    // then gives NaN, and that segment is never chosen.
                    f1 = (float)Math.Sqrt(f1);
                    if (f1 < smallest)
                    {
                        insertSegment = a;
                        smallest = f1;
                    }
                }

                
            }
            if (smallest < .005)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Finds the segment of the selected outline nearest the mouse UV, stores it in
        /// insertSegment and lineDist, and reports whether it lies within insertLength.
        /// </summary>
        public bool checkInsert()
        {
            if (cutouts.Count == 0 || cutouts[currentSegment].segments.Count == 0)
            {
                return false;
            }
            lineDist = float.MaxValue;
            float currentDist = float.MaxValue;
            for (int a = 0; a < cutouts[currentSegment].segments.Count; a++)
            {
                currentDist = cutouts[currentSegment].segments[a].getDistance(game.worldUV);
                if (currentDist < lineDist)
                {
                    lineDist = currentDist;
                    insertSegment = a;
                }
            }

            if (lineDist < insertLength)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same test as checkDelete, but with the larger moveLength.
        /// </summary>
        public bool checkMove()
        {
            if (cutouts.Count == 0 || cutouts[currentSegment].segments.Count == 0)
            {
                return false;
            }
            //find closest point you're clicking on
            List<Vector3> clickPoints = cutouts[currentSegment].getPoints();
            for (int a = 0; a < clickPoints.Count; a++)
            {
                float dist;
                Vector3 point = clickPoints[a];
                Vector3.Distance(ref point, ref game.worldMouse, out dist);
                if (dist < moveLength)
                {
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Drops the last point of the selected outline, which is where click appends.
        /// </summary>
        public void removeLastPoint()
        {
            cutouts[currentSegment].removePoint(cutouts[currentSegment].getPoints().Count - 1);
        }

        /// <summary>
        /// Resets all segment colours, then finds the selected outline's segment nearest the mouse
        /// UV, marks it and one of its endpoints, and refreshes the three can flags.
        /// </summary>
        public void Update()
        {
            //find closest line to mouse
            //add red point to that line show where it'll be
            lineDist = float.MaxValue;
            highlightA = highlightSegment = -1;

            float currentDist = float.MaxValue;
            // Every outline returns to its base colour first, so highlights from the previous
            // frame do not stay on unselected outlines.
            for (int b = 0; b < cutouts.Count; b++)
            {
                for (int a = 0; a < cutouts[b].segments.Count; a++)
                {
                    cutouts[b].segments[a].color = cutouts[b].baseColor;
                }
            }
            // An empty list, or a selection left out of range after removals, clears the flags and
            // resets the selection to 0 without touching the active flags.
            if (cutouts.Count == 0 || currentSegment >= cutouts.Count)
            {
                canDelete = false;
                canInsert = false;
                canMove = false;
                currentSegment = 0;
                return;
            }
            for (int a = 0; a < cutouts[currentSegment].segments.Count; a++)
            {
                currentDist = cutouts[currentSegment].segments[a].getDistance(game.worldUV);
                if (currentDist < lineDist)
                {
                    lineDist = currentDist;
                    highlightA = a;
                    highlightSegment = currentSegment;
                }
                // The selected outline's segments take its active colour while it is active, and
                // its base colour otherwise.
                if (cutouts[currentSegment].active)
                {
                    cutouts[currentSegment].segments[a].color = cutouts[currentSegment].activeColor;
                }
                else
                {
                    cutouts[currentSegment].segments[a].color = cutouts[currentSegment].baseColor;
                }
            }

            if (highlightA >= 0)
            {
                Vector3 distA, distB;
                distA = game.worldMouse - cutouts[highlightSegment].segments[highlightA].start.position;
                distB = game.worldMouse - cutouts[highlightSegment].segments[highlightA].end.position;
                // The endpoint farther from the mouse in world space is recoloured, and the end
                // point when the distances are equal. It turns white when the mouse is within
                // insertLength of the segment, and light green otherwise.
                if (lineDist < insertLength)
                {
                    if (distA.Length() > distB.Length())
                    {
                        cutouts[highlightSegment].segments[highlightA].start.color = Color.White;
                    }
                    else
                    {
                        cutouts[highlightSegment].segments[highlightA].end.color = Color.White;
                    }
                    cutouts[highlightSegment].segments[highlightA].color = Color.White;

                }
                else
                {
                    if (distA.Length() > distB.Length())
                    {
                        cutouts[highlightSegment].segments[highlightA].start.color = Color.LightGreen;
                    }
                    else
                    {
                        cutouts[highlightSegment].segments[highlightA].end.color = Color.LightGreen;
                    }
                }
                // Runs in both cases, so the segment itself always ends light green and only the
                // endpoint can show white.
                cutouts[highlightSegment].segments[highlightA].color = Color.LightGreen;
            }
            canDelete = checkDelete();
            // checkInsert repeats the nearest-segment search, which leaves lineDist and
            // insertSegment set for the caller.
            canInsert = checkInsert();
            canMove = checkMove();
        }

        /// <summary>
        /// Adds a new empty outline and selects it, unless the only outline is still empty, so a
        /// blank start is not doubled.
        /// </summary>
        public void startNextCut()
        {
            if (cutouts.Count != 1 || cutouts[0].getPoints().Count > 0)
            {
                //finish other cuts and start a new one
                cutouts.Add(new Cutout(game));
                CurrentSegment = cutouts.Count - 1;
            }
        }

        /// <summary>
        /// Setting wraps out-of-range values: with 3 outlines, 3 becomes 0 and -1 becomes 2, so
        /// stepping by one cycles through them. The previous outline is deactivated and the new one
        /// activated.
        /// </summary>
        public int CurrentSegment
        {
            get { return currentSegment; }
            set {

                int v = value;
                if (v >= cutouts.Count)
                {
                    v = 0;
                }
                else if (v < 0)
                {
                    v = cutouts.Count - 1;
                }
                //make the last one not active
                if (currentSegment < cutouts.Count)
                {
                    cutouts[currentSegment].active = false;
                }
                currentSegment = v;
                cutouts[currentSegment].active = true;
                if (cutouts[currentSegment].segments.Count > 0)
                {
                    //get center of group of points, and set camera rotation to that point 
                   
                    //get center
                    Vector3 center = cutouts[currentSegment].findCenter();
                        
                    //set camera rotation to that position.
                    if (center.X != 0 && center.Y != 0 && center.Z != 0)
                    {
                        // Reached only when the centre's X, Y and Z are all nonzero; a centre on
                        // any axis plane leaves the rotation unchanged.
                        center.Normalize();
                        // Atan2 gives the centre's direction in the XZ plane in -π..π, and the
                        // next lines move it into 0..2π. A centre of (-1, 2, -1) gives -3π/4,
                        // which is stored as 5π/4 ≈ 3.93.
                        float angle = (float)Math.Atan2(center.Z, center.X);
                        if (angle < 0)
                        {
                            angle = MathHelper.TwoPi + angle;
                        }
                        game.camera.Rotation = angle;
                    }
                }
            }
        }

        /// <summary>
        /// Draws every outline with the same matrix, in list order.
        /// </summary>
        public void Draw(Matrix mat)
        {
            for (int a = 0; a < cutouts.Count; a++)
            {
                cutouts[a].Draw(mat);
            }
        }
    }
}
