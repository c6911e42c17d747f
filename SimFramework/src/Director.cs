/*
 * A singleton that plays a script. An XML file of Part elements holding Scene elements becomes a
 * flat list of ScriptModel entries, and the director walks that list by index, creating each scene
 * page by reflection and navigating the shell's frame to it. ResetInstance must run before
 * GetInstance, and StartAction must run before any scene navigation. NextScene, PreviousScene and
 * SwitchScene each stop the running scene and the shell's threads first. Scene pages are cached by
 * name and reused when the same scene is shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SimFramework
{
    public class Director : IDirector
    {
        /// <summary>
        /// Guards the singleton reference and the scene switch that runs on the shell's dispatcher.
        /// </summary>
        private static readonly object Locker = new object();
        private static bool _disposed = false;
        private IList<ScriptModel> _scenes;
        private Dictionary<string, BaseScene> _sceneList;
        private BaseShell _shell;
        /// <summary>
        /// 当前场景指针
        /// </summary>
        private int _currSceneIndex = -1;
        /// <summary>
        /// 当前场景
        /// </summary>
        private BaseScene _currentScene;
        /// <summary>
        /// 单件变量
        /// </summary>
        private static IDirector _instance;

        private Director(BaseShell shell)
        {
            _sceneList = new Dictionary<string, BaseScene>();
            _shell = shell;
        }

        /// <summary>
        /// Stops and disposes any previous director before replacing it, so its scene's threads do
        /// not keep running alongside the new shell.
        /// </summary>
        public static IDirector ResetInstance(BaseShell shell)
        {
            lock (Locker)
            {
                if (_instance != null)
                {
                    _instance.FinishWork();
                    _instance.Dispose();
                }
                _instance = new Director(shell);
                _disposed = false;
                return GetInstance();
            }
        }

        public static IDirector GetInstance()
        {
            lock (Locker)
            {
                if (_instance == null)
                {
                    // BaseNoticeCenter.CurrentScene and BaseShell.OnClosed catch this and treat it
                    // as having no director.
                    throw new Exception("The director instance do not initialize,please invoke ResetInstance first!");
                }
                return _instance;
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~Director()
        {
            // _disposed is static, so all instances share it and ResetInstance clears it.
            if (!_disposed)
            {
                Dispose();
            }
        }

        /// <summary>
        /// shell对象，用于激发动画
        /// </summary>
        public BaseShell Shell
        {
            get { return _shell; }
            set { _shell = value; }
        }

        /// <summary>
        /// 当前演示场景
        /// </summary>
        public BaseScene CurrentScene
        {
            get { return _currentScene; }
        }

        /// <summary>
        /// Flags for the current run; the director only keeps them for whoever reads them.
        /// </summary>
        public bool IsAuto { get; set; }
        public bool IsClickStop { get; set; }

        /// <summary>
        /// 开始演示动画
        /// </summary>
        public void StartAction(string script, bool autoPlay)
        {
            // An empty script leaves no current scene and the index at -1. A Part without a name
            // attribute, or a Scene without a name or switch attribute, makes ReadScript throw.
            Reset();
            _scenes = ReadScript(script);//读取脚本xml文件

            if (_scenes.Count > 0)
            {
                _currSceneIndex = 0;
                SwitchScene(GetSceneName(_currSceneIndex), autoPlay);
            }
        }
        /// <summary>
        /// 开始演示动画（指名部分）
        /// </summary>
        /// <param name="part">部分名称</param>
        /// <param name="script">文件名</param>
        /// <param name="autoPlay">是否开启自动模式</param>
        public void StartAction(string part, string script, bool autoPlay)
        {
            // With an unknown part the list is empty, GetSceneName returns an empty string,
            // SwitchScene finds no match, and nothing is shown.
            Reset();
            _scenes = ReadScript(part, script);
            _currSceneIndex = 0;
            SwitchScene(GetSceneName(_currSceneIndex), autoPlay);
        }

        /// <summary>
        /// 进入下一场景
        /// </summary>
        public void NextScene(bool autoPlay)
        {
            // Stops the current scene before moving on. Past the last scene the index is put back
            // and nothing new is shown, so the finished scene stays stopped. With 4 scenes at
            // index 3, the index becomes 4 and then returns to 3.
            FinishWork();
            _currSceneIndex++;
            if (_currSceneIndex <= _scenes.Count - 1)
            {
                SwitchScene(GetSceneName(_currSceneIndex), autoPlay);
            }
            else
            {
                _currSceneIndex--;
            }
        }

        /// <summary>
        /// 进入上一场景
        /// </summary>
        public void PreviousScene(bool autoPlay)
        {
            // Before the first scene the index returns to 0 and the current scene's work thread is
            // started again, because FinishWork has just stopped it.
            FinishWork();
            _currSceneIndex--;
            if (_currSceneIndex >= 0)
            {
                SwitchScene(GetSceneName(_currSceneIndex), autoPlay);
            }
            else
            {
                _currSceneIndex++;
                if (_currentScene != null)
                {
                    _currentScene.StartRun();
                }
            }
        }

        /// <summary>
        /// 跳跃到指定场景
        /// </summary>
        /// <param name="sceneName">场景对象类名</param>
        /// <param name="autoPlay">当前场景是否为自动模式</param>
        public void SwitchScene(string sceneName, bool autoPlay)
        {
            // Matches on the script's scene name, and an unknown name does nothing. If the current
            // scene's class name matches, it is left running, so switching to the current scene
            // does not restart it.
            IEnumerable<ScriptModel> query = _scenes.Where(p => p.SceneName == sceneName);
            if (query.Any())
            {
                ScriptModel sceneModel = query.First();//指定的场景复杂描述对象

                if (_currentScene == null ||
                    _currentScene.GetType().Name != sceneName)
                {
                    // Runs on the calling thread, before the switch moves to the dispatcher.
                    FinishWork();//收工

                    //执行转接
                    _shell.Dispatcher.Invoke(new Action(() =>
                    {
                        lock (Locker)
                        {
                            //清除演示状态
                            _currSceneIndex = sceneModel.SceneIndex;
                            BaseScene scene = LoadScene(sceneModel);
                            scene.SceneIndex = _currSceneIndex;
                            scene.PartIndex = sceneModel.PartIndex;
                            scene.SceneName = sceneName;
                            _currentScene = scene;
                            _currentScene.AutoPlay = autoPlay;

                            // Empties the frame's back stack before navigating, so the frame keeps
                            // no history of earlier scene pages.
                            while (_shell.FrameContainer.NavigationService.RemoveBackEntry() != null)
                            {
                            }
                            // Navigating loads the page; its Loaded handler builds its actors on
                            // first use and starts its work thread.
                            _shell.FrameContainer.Navigate(scene);
                            LogUtil.Log.InfoFormat("Director::SwitchScene : switch scene name :{0},scene index={1}", sceneName, _currSceneIndex);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// 停滞所有活动线程
        /// </summary>
        public void FinishWork()
        {
            if (_currentScene != null)
            {
                _currentScene.FinishWork();
            }
            // Either the scene or the shell may be missing, so this can run before StartAction
            // without failing.
            if (_shell != null)
            {
                _shell.FinishWork();
            }
        }

        /// <summary>
        /// 销毁场景
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        public void DestroyScene(string sceneName)
        {
            _sceneList.Remove(sceneName);
        }

        /// <summary>
        /// 回收资源
        /// </summary>
        public void Dispose()
        {
            // Only forces a garbage collection and records the disposal. The cached scenes and the
            // script list are left as they are.
            if (!_disposed)
            {
                GC.Collect();
                _disposed = true;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Reset()
        {
            // The running scene is stopped and the cache dropped, so the first scene is loaded anew.
            FinishWork();
            _currentScene = null;
            _sceneList.Clear();
            // -1 means no scene is selected. StartAction sets it to 0 once the script has scenes.
            _currSceneIndex = -1;
            _scenes = null;
        }

        /// <summary>
        /// 读取演示脚本
        /// </summary>
        /// <param name="script">脚本路径</param>
        /// <returns>脚本中的场景列表</returns>
        private IList<ScriptModel> ReadScript(string script)
        {
            //读取文件
            XElement root;
            // Whitespace-only text is dropped. DTDs are parsed, and with no resolver no external
            // resources are fetched.
            using (XmlReader reader = XmlReader.Create(script, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true }))
            {
                root = XElement.Load(reader);
            }
            List<ScriptModel> scenes = new List<ScriptModel>();
            IEnumerable<XElement> partElements = root.Elements("Part");

            // Scene indexes keep counting across parts instead of restarting, so they match
            // positions in the returned list. Parts with 2 and 3 scenes give scene indexes 0-1 and
            // 2-4, with part indexes 0 and 1.
            int partIndex = 0, sceneIndex = 0;
            foreach (XElement part in partElements)
            {
                String partName = part.Attribute("name").Value;
                // Descendants also finds Scene elements nested deeper inside the part, while the
                // part-only overload reads only direct children.
                IEnumerable<XElement> sceneElements = part.Descendants("Scene");

                foreach (XElement element in sceneElements)
                {
                    ScriptModel model = new ScriptModel
                                            {
                                                PartIndex = partIndex,
                                                PartName = partName,
                                                SceneIndex = sceneIndex,
                                                SceneName = element.Attribute("name").Value,
                                                AdjacentSwitch = element.Attribute("switch").Value
                                            };
                    scenes.Add(model);

                    sceneIndex++;
                }
                partIndex++;
            }
            return scenes;
        }

        /// <summary>
        /// 读取演示脚本
        /// </summary>
        /// <param name="partName">部分名称</param>
        /// <param name="script">脚本路径</param>
        /// <returns>脚本中的场景列表</returns>
        private IList<ScriptModel> ReadScript(string partName, string script)
        {
            XElement root;
            using (XmlReader reader = XmlReader.Create(script, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true }))
            {
                root = XElement.Load(reader);
            }
            List<ScriptModel> scenes = new List<ScriptModel>();

            // Only the first Part with that name is read. Its scenes are numbered from 0, and all
            // of them get part index 0.
            IEnumerable<XElement> partElements = root.Elements("Part").Where(p => p.Attribute("name").Value == partName);
            if (partElements.Any())
            {
                IEnumerable<XElement> sceneElements = partElements.First().Elements("Scene");
                int sceneIndex = 0;

                foreach (XElement element in sceneElements)
                {
                    ScriptModel model = new ScriptModel
                                            {
                                                PartIndex = 0,
                                                PartName = partName,
                                                SceneIndex = sceneIndex,
                                                SceneName = element.Attribute("name").Value,
                                                AdjacentSwitch = element.Attribute("switch").Value
                                            };
                    scenes.Add(model);
                    sceneIndex++;
                }
            }
            return scenes;
        }

        /// <summary>
        /// 装载场景
        /// </summary>
        /// <param name="model">场景描述对象</param>
        /// <returns>场景对象引用</returns>
        private BaseScene LoadScene(ScriptModel model)
        {
            // A cached page is returned as it is, so AdjacentSwitch from the script is applied
            // only when the page is first created.
            if (_sceneList.ContainsKey(model.SceneName))
            {
                return _sceneList[model.SceneName];
            }
            // The class is looked up as shell namespace + ".Scenes." + SceneName in the shell's
            // assembly, ignoring case. CreateInstance gives null when no such type exists, and
            // that null is returned without being cached. A type that is not a BaseScene makes the
            // cast throw.
            BaseScene scene =
                (BaseScene)_shell.GetType().Assembly.CreateInstance(_shell.GetType().Namespace + ".Scenes." + model.SceneName, true);
            if (scene != null)
            {
                // The switch attribute is parsed ignoring case, so "next" becomes Next. A value
                // that names no member throws.
                scene.AdjacentSwitch = (AdjacentSwitchType)Enum.Parse(typeof(AdjacentSwitchType), model.AdjacentSwitch, true);
                _sceneList.Add(model.SceneName, scene);
            }
            return scene;
        }

        /// <summary>
        /// 获取场景名称
        /// </summary>
        /// <param name="sceneIndex">场景索引</param>
        /// <returns>场景名称</returns>
        private string GetSceneName(int sceneIndex)
        {
            // Returns an empty string when no scene has that index, which SwitchScene then
            // ignores.
            IEnumerable<ScriptModel> query = _scenes.Where(p => p.SceneIndex == sceneIndex);
            if (query.Any())
            {
                return query.First().SceneName;
            }
            return string.Empty;
        }
    }
}
