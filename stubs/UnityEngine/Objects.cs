// Plain stand-in, for this project, of Unity's objects and components: GameObject, Transform,
// Behaviour and MonoBehaviour with its coroutines. Not the engine; only what this game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Components of type T on active objects, in the order they were added.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.Objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (var component in go.Components)
                    {
                        if (component is T t)
                        {
                            found.Add(t);
                        }
                    }
                }
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.Switched(this, value);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The object's name is copied once here and at the transform, so renaming the object
            // later leaves its components' names unchanged; in Unity a component's name is always
            // its object's name. The transform is not added to Components, so
            // GetComponent<Transform>() gives null in this stub, while Unity returns the
            // transform.
            var component = new T { gameObject = this, name = name };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in Components)
            {
                if (component is T t)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the named method, whatever its access, on each behaviour of this object.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            Engine.Send(this, methodName, value == null ? new object[0] : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// Position and rotation against the parent. Scale stays local: it does not reach children.
    /// </summary>
    public class Transform : Component
    {
        Transform mParent;
        Quaternion mLocalRotation = Quaternion.identity;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return mParent; }
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                mParent?.Children.Remove(this);
                mParent = value;
                mParent?.Children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.position + mParent.rotation * localPosition; }
            set { localPosition = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * (value - mParent.position); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return mLocalRotation.eulerAngles; }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0, 0, 1); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Quaternion.Inverse(rotation) * (point - position);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;

        /// <summary>
        /// Runs the routine at once up to its first yield, as Unity does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Console.WriteLine("error: coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Engine.Coroutines)
            {
                if (coroutine.Owner == this)
                {
                    coroutine.Done = true;
                }
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class WaitForFixedUpdate
    {
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal bool Done;
        readonly IEnumerator mRoutine;
        object mWait;
        double mResumeTime;
        int mYieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            mRoutine = routine;
        }

        /// <summary>
        /// Goes on once what it waits for is over: the next physics step for WaitForFixedUpdate,
        /// otherwise the coroutine pass of a later frame.
        /// </summary>
        internal void Resume(bool afterPhysics)
        {
            if (Done || afterPhysics != mWait is WaitForFixedUpdate)
            {
                return;
            }
            if (!afterPhysics && mYieldFrame == Engine.FrameCount || mWait is WaitForSeconds && Time.Now < mResumeTime || mWait is Coroutine nested && !nested.Done)
            {
                return;
            }
            Step();
        }

        internal void Step()
        {
            do
            {
                if (!mRoutine.MoveNext() || Done)
                {
                    Done = true;
                    return;
                }
                mWait = mRoutine.Current;
            } while (mWait is Coroutine nested && nested.Done);

            mYieldFrame = Engine.FrameCount;
            if (mWait is WaitForSeconds wait)
            {
                mResumeTime = Time.Now + wait.Seconds;
            }
        }
    }
}
