#region Using clauses
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Shadows;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Effects.Deferred;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Editor.Controls;
using SynapseGaming.LightingSystem.Editor.ContentProcessors;
using SynapseGaming.LightingSystem.Effects.Passes;
using SynapseGaming.LightingSystem.Editor.Tags;
using SynapseGaming.LightingSystem.Helpers;
using SynapseGaming.LightingSystem.Core;
#endregion

namespace Fentato.Engine
{
    /// <summary>
    /// Describes one prop group made by AddPropsToListFromLocators. The instance containers it
    /// built sit at positions instanceContainerStartIndex up to instanceContainerStartIndex +
    /// instanceContainerCount in ContainerList, and modelsInPropCollection holds one file name per
    /// placed instance.
    /// </summary>
    public class PropCollectionInfo
    {
        /// <summary>
        /// One entry per instance, so the same file name repeats once for each locator it was
        /// placed at.
        /// </summary>
        public List<string> modelsInPropCollection;
        /// <summary>
        /// This is a position in ContainerList, so it only stays valid while no earlier entry is
        /// removed, for example by CompactInstanceContainers.
        /// </summary>
        public int instanceContainerStartIndex;
        public int instanceContainerCount;
    }

    /// <summary>
    /// Contains a collection of instance containers and handles instance requests. 
    /// Tracks all instances without necessarily having them in the scene.
    /// </summary>
    public class InstanceManager
    {
        #region singleton
        /// <summary>
        /// Created eagerly when the type is first used. The constructor is private, so this is the
        /// only instance.
        /// </summary>
        static InstanceManager instance = new InstanceManager();

        public static InstanceManager Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Holds only containers that have already been built. Every add method calls Build before
        /// adding a container here. Ranged unloads can leave null slots until
        /// CompactInstanceContainers runs.
        /// </summary>
        List<InstanceContainer> containerList = new List<InstanceContainer>();

        public List<InstanceContainer> ContainerList
        {
            get { return containerList; }
        }

        private InstanceManager()
        {
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// </summary>
        /// <param name="instancesToAdd">The amount of instances to add</param>
        /// <param name="transform">the XNA transform for this instance</param>
        public void AddModelInstancesToList(ContentManager content, string modelFilename, int instancesToAdd, Matrix transform)
        {
            // Load the model
            Model model = content.Load<Model>(modelFilename);

            // Get some data for this kind of model. Default data is okay, but add more in case you need per material/instance momentum blur control,
            // lod parameters, etc.
            IInstanceSourceData instanceSourceData = new InstanceModelSourceData(model);

            // clone the shader code for the model so that the animation mode change doesn't modifiy it for other instances
            DeferredObjectEffect modelEffectClone = (DeferredObjectEffect)(model.Meshes[0].Effects[0].Clone());
            // Only the clone is switched to skinned, so the effect held by the loaded model keeps
            // its own setting.
            modelEffectClone.Skinned = true;


            // Stays null when instancesToAdd is zero or less, so nothing is built or added in that
            // case.
            InstanceContainer container = null;

            // Every instance gets the same transform, so all copies of the model are placed at one
            // spot.
            for (int i = 0; i < instancesToAdd; i++)
            {
                // Make a new instance container if we need to, and add a starting instance 
                if (container == null || container.HasSpaceForInstance(instanceSourceData) == false)
                {
                    // This one is done, build stuff.
                    if (container != null)
                    {
                        // A container is built and listed only once it is full, before it is
                        // replaced by a fresh one.
                        container.Build();
                        containerList.Add(container);
                    }

                    // Make a new container. Keep track of effect along with model data source, so models that have 'model sources' retain their effect in the container
                    container = new InstanceContainer(RenderManager.Instance.Graphics.GraphicsDevice, modelEffectClone);
                }

                // Go!
                container.AddInstance(instanceSourceData,
                    transform);
            }

            // Builds and lists the last container, which may be only partly full.
            if (container != null)
            {
                container.Build();
                containerList.Add(container);
                container = null;
            }

        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// The number of instances to add is taken from the number of locators in the model.
        /// </summary>
        public int AddModelInstancesToListFromLocators(ContentManager content, string modelFilename, string locatorFileName, string locatorName, string[] excludeLocators, Matrix rotate)
        {
            // Load the locator model
            Model locatorModel = content.Load<Model>(locatorFileName);
            // The locator model is loaded through the same ContentManager, so a repeated file name
            // gives back the cached model.
            return AddModelInstancesToListFromLocators(content, modelFilename, locatorModel, locatorName, excludeLocators, rotate);
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// The number of instances to add is taken from the number of locators in the model.
        /// </summary>
        public int AddModelInstancesToListFromLocators(ContentManager content, string modelFilename, Model locators, string locatorName, string[] excludeLocators, Matrix rotate)
        {
            // Load the model
            Model model = content.Load<Model>(modelFilename);

            // Get some data for this kind of model. Default data is okay, but add more in case you need per material/instance momentum blur control,
            // lod parameters, etc.
            IInstanceSourceData instanceSourceData = new InstanceModelSourceData(model);

            // clone the shader code for the model so that the animation mode change doesn't modifiy it for other instances
            DeferredObjectEffect modelEffectClone = (DeferredObjectEffect)(model.Meshes[0].Effects[0].Clone());
            // All containers made by this call share this one cloned effect.
            modelEffectClone.Skinned = true;

            InstanceContainer container = null;
            // Only the root bone transform and each locator's own parent bone transform are
            // combined. Bones in between are not walked, so locators are expected to sit directly
            // under the root.
            Matrix rootMat = locators.Root.Transform;
            int numInstancesAdded = 0;

            // Iterate through all the locators looking for one that matches our locator name and adding them in to our list
            for (int i = 0; i < locators.Meshes.Count; i++)
            {
                ModelMesh mesh = locators.Meshes[i];
                // This is a substring match. A locatorName of "Rock" also picks up meshes such as
                // "Rock_12" and "BigRock".
                if (mesh.Name.Contains(locatorName))
                {
                    // A null excludeLocators means nothing is excluded. Each entry is also a
                    // substring match against the mesh name.
                    if (excludeLocators != null)
                    {
                        bool foundMatch = false;
                        foreach (string exClude in excludeLocators)
                        {
                            if (mesh.Name.Contains(exClude))
                            {
                                foundMatch = true;
                                break;
                            }
                        }
                        if (foundMatch == true)
                        {
                            // exclude this locator
                            continue;
                        }
                    }

                    // Make a new instance container if we need to, and add a starting instance 
                    if (container == null || container.HasSpaceForInstance(instanceSourceData) == false)
                    {
                        // This one is done, build stuff.
                        if (container != null)
                        {
                            container.Build();
                            containerList.Add(container);
                        }

                        // Make a new container. Keep track of effect along with model data source, so models that have 'model sources' retain their effect in the container
                        container = new InstanceContainer(RenderManager.Instance.Graphics.GraphicsDevice, modelEffectClone);
                    }

                    // XNA uses row vectors, so Multiply(a, b) applies a first and then b. Here the
                    // locator's local transform is applied before the root transform.
                    Matrix tempMat = Matrix.Multiply(mesh.ParentBone.Transform, rootMat);
                    // rotate is applied first, in the prop's own space, before it is moved to the
                    // locator. This turns each prop in place rather than orbiting it around the
                    // origin.
                    tempMat = Matrix.Multiply(rotate, tempMat);

                    // Go!
                    container.AddInstance(instanceSourceData,
                        tempMat);

                    // Only counts locators that were actually placed. Excluded or non-matching
                    // meshes are not counted.
                    ++numInstancesAdded;
                }
            }

            if (container != null)
            {
                container.Build();
                containerList.Add(container);
                container = null;
            }

            // Returns 0 when no locator matched. In that case no container is created or added.
            return numInstancesAdded;
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// Each locator name picks the model with the same index.
        /// </summary>
        public int AddMultipleModelInstancesToListFromMultipleLocators(ContentManager content, string[] modelFilenames, string locatorFileName, string[] locatorNames, string[] excludeLocators, Matrix rotate)
        {
            // Load the locator model
            Model locatorModel = content.Load<Model>(locatorFileName);
            // locatorNames and modelFilenames are paired by index, so locatorNames must not be
            // longer than modelFilenames.
            return AddMultipleModelInstancesToListFromMultipleLocators(content, modelFilenames, locatorModel, locatorNames, excludeLocators, rotate);
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// Each locator name picks the model with the same index.
        /// </summary>
        public int AddMultipleModelInstancesToListFromMultipleLocators(ContentManager content, string[] modelFilenames, Model locators, string[] locatorNames, string[] excludeLocators, Matrix rotate)
        {
            // Load the models
            Model[] models = new Model[modelFilenames.Length];
            // Source data is built for each model, but only the first model's effect is cloned and
            // shared by every container.
            IInstanceSourceData[] instanceSourceData = new IInstanceSourceData[modelFilenames.Length];
            for (int i = 0; i < modelFilenames.Length; i++)
            {
                models[i] = content.Load<Model>(modelFilenames[i]);
                instanceSourceData[i] = new InstanceModelSourceData(models[i]);
            }

            // clone the shader code for the model so that the animation mode change doesn't modifiy it for other instances
            DeferredObjectEffect modelEffectClone = (DeferredObjectEffect)(models[0].Meshes[0].Effects[0].Clone());
            // Every model in this call is drawn through this effect taken from models[0], whatever
            // effects the other models carry.
            modelEffectClone.Skinned = true;

            InstanceContainer container = null;
            Matrix rootMat = locators.Root.Transform;
            int numInstancesAdded = 0;

            // Iterate through all the locators looking for ones that match one of our locator names
            for (int i = 0; i < locators.Meshes.Count; i++)
            {
                ModelMesh mesh = locators.Meshes[i];
                // Stays null when no name matches, or when every matching name hits an exclusion,
                // and then the mesh is skipped.
                IInstanceSourceData childSourceData = null;
                for (int nameIndex = 0; nameIndex < locatorNames.Length; nameIndex++)
                {
                    // Names are tried in array order and the first unexcluded match wins. A mesh
                    // containing two names takes the model of the earlier one.
                    if (mesh.Name.Contains(locatorNames[nameIndex]))
                    {
                        if (excludeLocators != null)
                        {
                            bool foundMatch = false;
                            foreach (string exClude in excludeLocators)
                            {
                                if (mesh.Name.Contains(exClude))
                                {
                                    foundMatch = true;
                                    break;
                                }
                            }
                            // This continue moves on to the next locator name, not the next mesh.
                            // The exclusion list is checked again for each matching name.
                            if (foundMatch == true)
                            {
                                // exclude this locator
                                continue;
                            }
                        }
                        childSourceData = instanceSourceData[nameIndex];
                        break;
                    }
                }

                // Different models can share one container. HasSpaceForInstance is asked with the
                // model about to be added, since the space it needs can differ per model.
                if (childSourceData != null)
                {
                    // Make a new instance container if we need to, and add a starting instance 
                    if (container == null || container.HasSpaceForInstance(childSourceData) == false)
                    {
                        // This one is done, build stuff.
                        if (container != null)
                        {
                            container.Build();
                            containerList.Add(container);
                        }

                        container = new InstanceContainer(RenderManager.Instance.Graphics.GraphicsDevice, modelEffectClone);
                    }

                    Matrix tempMat = Matrix.Multiply(mesh.ParentBone.Transform, rootMat);
                    tempMat = Matrix.Multiply(rotate, tempMat);

                    // Go!
                    container.AddInstance(childSourceData, tempMat);

                    ++numInstancesAdded;
                }
            }

            if (container != null)
            {
                container.Build();
                containerList.Add(container);
                container = null;
            }

            return numInstancesAdded;
        }

        /// <summary>
        /// Add multiple props from the specified locator file
        /// </summary>
        public void AddPropsToListFromLocators(ContentManager content, string locatorFilename, string propsPath, Matrix rotate, out List<PropCollectionInfo> propsInfo)
        {
            // Digits and '.' are stripped from locator names so that numbered copies such as
            // "Crate_02.1" reduce to one prop name.
            char[] numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.' };

            // a collection of collections. Each list in here will contain dissimilar props that we want to make up a PropCollection
            List<string> propCollectionSingleProp = new List<string>();
            // Each inner list is one collection of different prop names that share the prefix
            // before the first underscore.
            List<List<string>> propCollectionMultiProps = new List<List<string>>();

            propsInfo = new List<PropCollectionInfo>();

            // load the locator model
            Model locatorModel = content.Load<Model>(locatorFilename);
            for (int i = 0; i < locatorModel.Meshes.Count; i++)
            {
                ModelMesh mesh = locatorModel.Meshes[i];

                string shipLocatorShortname = mesh.Name;
                // Removes every digit and dot one character at a time. "Barrel_Red03.2" becomes
                // "Barrel_Red".
                int charFoundIndex = shipLocatorShortname.IndexOfAny(numbers);    // remove numbers and dots
                while (charFoundIndex != -1)
                {
                    shipLocatorShortname = shipLocatorShortname.Remove(charFoundIndex, 1);
                    charFoundIndex = shipLocatorShortname.IndexOfAny(numbers);
                }

                // remove trailing '_'
                shipLocatorShortname = shipLocatorShortname.TrimEnd(new char[] { '_' });

                int indexOfUnderscore = shipLocatorShortname.IndexOf('_');
                // With no underscore, the stripped name is used directly as the prop file name
                // under propsPath.
                if (indexOfUnderscore == -1)
                {
                    // need to make this into it's own collection
                    if (propCollectionSingleProp.Contains(shipLocatorShortname) == false)
                    {
                        // Duplicates are skipped, so each prop name is loaded and placed only
                        // once, however many locators use it.
                        propCollectionSingleProp.Add(shipLocatorShortname);
                    }
                }
                else
                {
                    // is this name already in one of the PropCollection multiProp collections?
                    string propCollectionName = shipLocatorShortname.Substring(0, indexOfUnderscore);
                    bool addList = true;
                    foreach (List<string> propCollection in propCollectionMultiProps)
                    {
                        foreach (string propName in propCollection)
                        {
                            // Membership is decided by substring. A name that merely contains the
                            // prefix, such as "BigBarrel_Red" for prefix "Barrel", counts as
                            // already in the collection.
                            if (propName.Contains(propCollectionName))
                            {
                                addList = false;
                                if (propCollection.Contains(shipLocatorShortname) == false)
                                {
                                    propCollection.Add(shipLocatorShortname);
                                    break;
                                }
                            }
                        }
                        // Stops at the first collection that matched, so a name is added to at
                        // most one collection.
                        if (addList == false)
                            break;
                    }
                    // No collection held the prefix, so this name starts a new one.
                    if (addList == true)
                    {
                        List<string> newSublist = new List<string>();
                        newSublist.Add(shipLocatorShortname);
                        propCollectionMultiProps.Add(newSublist);
                    }
                }
            }

            // now go through the collections of props and generate multiple models in the scene
            foreach (string singlePropName in propCollectionSingleProp)
            {
                PropCollectionInfo propCollectionInfo = new PropCollectionInfo();
                // The stripped name is appended to propsPath as it is, so the prop files must be
                // named exactly as the stripped locator names.
                string fileName = propsPath + singlePropName;
                // The start index is taken before adding. The count after adding is then exactly
                // the containers this prop created.
                propCollectionInfo.instanceContainerStartIndex = this.ContainerList.Count;
                // This uses the stripped name as a substring filter, so a single prop also claims
                // any locator whose name contains it, including locators grouped into a multi-prop
                // collection.
                int numPropsAdded = this.AddModelInstancesToListFromLocators(content, fileName, locatorModel, singlePropName, null, rotate);
                propCollectionInfo.instanceContainerCount = this.ContainerList.Count - propCollectionInfo.instanceContainerStartIndex;
                propCollectionInfo.modelsInPropCollection = new List<string>(numPropsAdded);
                for (int modelNameIndex = 0; modelNameIndex < numPropsAdded; modelNameIndex++)
                {
                    propCollectionInfo.modelsInPropCollection.Add(fileName);
                }
                propsInfo.Add(propCollectionInfo);
            }
            // Multi-prop collections repeat the placement logic inline here so that each placed
            // instance can record which prop file it used.
            Matrix rootMat = locatorModel.Root.Transform;
            foreach (List<string> propCollection in propCollectionMultiProps)
            {
                PropCollectionInfo propCollectionInfo = new PropCollectionInfo();
                propCollectionInfo.modelsInPropCollection = new List<string>();
                propCollectionInfo.instanceContainerStartIndex = this.ContainerList.Count;

                // load the different prop collections
                Model[] propModels = new Model[propCollection.Count];
                IInstanceSourceData[] instanceSourceData = new IInstanceSourceData[propCollection.Count];
                for (int modelNameIndex = 0; modelNameIndex < propCollection.Count; modelNameIndex++)
                {
                    string propName = propCollection[modelNameIndex];
                    string fileName = propsPath + propName;
                    propModels[modelNameIndex] = content.Load<Model>(fileName);
                    // Get some data for this kind of model. Default data is okay, but add more in case you need per material/instance momentum blur control,
                    // lod parameters, etc.
                    instanceSourceData[modelNameIndex] = new InstanceModelSourceData(propModels[modelNameIndex]);
                }

                // clone the shader code for the model so that the animation mode change doesn't modifiy it for other instances
                DeferredObjectEffect modelEffectClone = (DeferredObjectEffect)(propModels[0].Meshes[0].Effects[0].Clone());
                // Every prop in this collection is drawn with the effect of the first prop listed.
                modelEffectClone.Skinned = true;

                InstanceContainer container = null;


                // Iterate through all the locators looking for ones that match this collection and adding them in to our list
                for (int meshIndex = 0; meshIndex < locatorModel.Meshes.Count; meshIndex++)
                {
                    ModelMesh mesh = locatorModel.Meshes[meshIndex];
                    IInstanceSourceData childSourceData = null;
                    string childPropName = null;
                    // The first name in the collection that the mesh name contains wins. Names
                    // added earlier take priority.
                    for (int collIndex = 0; collIndex < propCollection.Count; collIndex++)
                    {
                        string propName = propCollection[collIndex];
                        if (mesh.Name.Contains(propName))
                        {
                            childSourceData = instanceSourceData[collIndex];
                            // The full file name is kept so modelsInPropCollection lines up
                            // one-to-one with the placed instances, in placement order.
                            childPropName = propsPath + propName;
                            break;
                        }
                    }
                    if (childSourceData != null)
                    {
                        // Make a new instance container if we need to, and add a starting instance 
                        if (container == null || container.HasSpaceForInstance(childSourceData) == false)
                        {
                            // This one is done, build stuff.
                            if (container != null)
                            {
                                container.Build();
                                containerList.Add(container);
                            }

                            // Make a new container. Keep track of effect along with model data source, so models that have 'model sources' retain their effect in the container
                            container = new InstanceContainer(RenderManager.Instance.Graphics.GraphicsDevice, modelEffectClone);
                        }

                        Matrix tempMat = Matrix.Multiply(mesh.ParentBone.Transform, rootMat);
                        tempMat = Matrix.Multiply(rotate, tempMat);

                        // Go!
                        container.AddInstance(childSourceData,
                            tempMat);

                        // Added only for placed instances, so its count equals the number of
                        // instances in this collection.
                        propCollectionInfo.modelsInPropCollection.Add(childPropName);
                    }
                }

                // Each collection closes its own last container, so containers are never shared
                // between two collections.
                if (container != null)
                {
                    container.Build();
                    containerList.Add(container);
                    container = null;
                }

                // Contiguous because containers are only appended while this collection is being
                // built.
                propCollectionInfo.instanceContainerCount = this.ContainerList.Count - propCollectionInfo.instanceContainerStartIndex;
                propsInfo.Add(propCollectionInfo);
            }
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// The number of instances to add is taken from the number of locators in the model.
        /// </summary>
        public int AddMultipleModelInstancesToListFromLocators(ContentManager content, string[] modelFilenames, string locatorFileName, string locatorName, string[] excludeLocators, Matrix rotate)
        {
            Model locatorModel = content.Load<Model>(locatorFileName);
            // Every model in modelFilenames is placed at every matching locator.
            return AddMultipleModelInstancesToListFromLocators(content, modelFilenames, locatorModel, locatorName, excludeLocators, rotate);
        }

        /// <summary>
        /// Just add them to the list, put them in the scene later using Submit to Render
        /// The number of instances to add is taken from the number of locators in the model.
        /// </summary>
        public int AddMultipleModelInstancesToListFromLocators(ContentManager content, string[] modelFilenames, Model locators, string locatorName, string[] excludeLocators, Matrix rotate)
        {
            // Load the models
            Model[] models = new Model[modelFilenames.Length];
            IInstanceSourceData[] instanceSourceData = new IInstanceSourceData[modelFilenames.Length];
            for (int i = 0; i < modelFilenames.Length; i++)
            {
                models[i] = content.Load<Model>(modelFilenames[i]);
                // Get some data for this kind of model. Default data is okay, but add more in case you need per material/instance momentum blur control,
                // lod parameters, etc.
                instanceSourceData[i] = new InstanceModelSourceData(models[i]);
            }

            // clone the shader code for the model so that the animation mode change doesn't modifiy it for other instances
            DeferredObjectEffect modelEffectClone = (DeferredObjectEffect)(models[0].Meshes[0].Effects[0].Clone());
            modelEffectClone.Skinned = true;

            InstanceContainer container = null;
            Matrix rootMat = locators.Root.Transform;
            int numInstancesAdded = 0;

            // Iterate through all the locators looking for one that matches our locator name and adding them in to our list
            for (int i = 0; i < locators.Meshes.Count; i++)
            {
                ModelMesh mesh = locators.Meshes[i];
                if (mesh.Name.Contains(locatorName))
                {
                    if (excludeLocators != null)
                    {
                        bool foundMatch = false;
                        foreach (string exClude in excludeLocators)
                        {
                            if (mesh.Name.Contains(exClude))
                            {
                                foundMatch = true;
                                break;
                            }
                        }
                        if (foundMatch == true)
                        {
                            // exclude this locator
                            continue;
                        }
                    }

                    // One instance of each model is stacked at the same locator. With 3 models and
                    // 4 locators, 12 instances are added.
                    foreach (IInstanceSourceData instanceSource in instanceSourceData)
                    {
                        // Make a new instance container if we need to, and add a starting instance 
                        if (container == null || container.HasSpaceForInstance(instanceSource) == false)
                        {
                            // This one is done, build stuff.
                            if (container != null)
                            {
                                container.Build();
                                containerList.Add(container);
                            }

                            // Make a new container. Keep track of effect along with model data source, so models that have 'model sources' retain their effect in the container
                            container = new InstanceContainer(RenderManager.Instance.Graphics.GraphicsDevice, modelEffectClone);
                        }

                        // The same for every model at this locator, since it depends only on the
                        // mesh and rotate.
                        Matrix tempMat = Matrix.Multiply(mesh.ParentBone.Transform, rootMat);
                        tempMat = Matrix.Multiply(rotate, tempMat);

                        // Go!
                        container.AddInstance(instanceSource, tempMat);

                        // Counts instances, not locators. The result is the number of matching
                        // locators times the number of models.
                        ++numInstancesAdded;
                    }
                }
            }

            if (container != null)
            {
                container.Build();
                containerList.Add(container);
                container = null;
            }

            return numInstancesAdded;
        }

        /// <summary>
        /// Submits every listed container to the renderer, including containers that were already
        /// submitted.
        /// </summary>
        public void SubmitToRender()
        {
            foreach (InstanceContainer container in containerList)
            {
                if (container != null)
                    RenderManager.Instance.Submit(container.sceneObject);
            }
        }

        /// <summary>
        /// endIndex is exclusive. With startIndex 2 and endIndex 5, containers 2, 3 and 4 are
        /// submitted.
        /// </summary>
        public void SubmitToRender(int startIndex, int endIndex)
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                RenderManager.Instance.Submit(containerList[i].sceneObject);
            }
        }

        /// <summary>
        /// Only takes the objects out of the scene. They stay on their containers, so they can be
        /// submitted again later.
        /// </summary>
        public void ClearFromRender()
        {
            foreach (InstanceContainer container in containerList)
            {
                if (container != null)
                    RenderManager.Instance.Remove(container.sceneObject);
            }
        }

        /// <summary>
        /// Unlike the full clear, this also clears and drops each scene object. Containers in this
        /// range have no scene object afterwards, and those already without one are skipped.
        /// </summary>
        public void ClearFromRender(int startIndex, int endIndex)
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                InstanceContainer container = containerList[i];
                if (container.sceneObject != null)
                {
                    RenderManager.Instance.Remove(container.sceneObject);
                    container.sceneObject.Clear();
                    container.sceneObject = null;
                }
            }
        }

        /// <summary>
        /// Disposes every container and empties the list, which invalidates every index stored in
        /// PropCollectionInfo.
        /// </summary>
        public void UnloadInstances()
        {
            foreach (InstanceContainer container in containerList)
            {
                if (container != null)
                    container.Dispose();
            }
            containerList.Clear();
        }

        /// <summary>
        /// Nulls the slots instead of removing them, so later containers keep their indices and
        /// ranges stored in PropCollectionInfo stay valid. endIndex is exclusive.
        /// </summary>
        public void UnloadInstances(int startIndex, int endIndex)
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                if (containerList[i] != null)
                {
                    containerList[i].Dispose();
                    containerList[i] = null;
                }
            }
        }

        /// <summary>
        /// Removing slots shifts every later container down. Stored start indices that point past a
        /// removed slot no longer match afterwards.
        /// </summary>
        public void CompactInstanceContainers()
        {
            // Remove any null blots from having NULLed out our containers
            for (int i = 0; i < containerList.Count; i++)
            {
                if (containerList[i] == null)
                {
                    containerList.RemoveAt(i);
                    // Steps back so the item that just moved into slot i is checked too. Without
                    // this, two nulls in a row would leave the second one in place.
                    i--;
                }
            }
        }
    }
}
