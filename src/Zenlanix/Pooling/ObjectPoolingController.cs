/*
 * Keeps a queue of inactive instances of one prefab, created up front and grown one at a time on
 * demand. InitializePool resolves the parent object by name, or places instances at the scene root
 * when no name is set, then refills the queue with _poolSize new instances. GetPoolable hands out
 * an instance by removing it from the queue. AddPoolable or EnqueuePoolable puts it back, and
 * Dispose destroys whatever is queued.
 */
using UnityEngine;

namespace Zenlanix.Pooling
{
    [CreateAssetMenu(fileName = "Pool-", menuName = "Zenlanix/Pooling/ObjectPoolingController")]
    public class ObjectPoolingController : ObjectPool
    {
        private Transform _poolableObjectParentTransform = null;

        private bool _isInstantiatedGlobally = false;

        public override void InitializePool ()
        {

            if (!string.IsNullOrEmpty (poolableObjectParent)) {

                // When no object has that name, Find returns null and .transform throws. The error
                // is logged and the parent stays null, so new instances are parented to nothing
                // and sit at the scene root.
                try {
                    _poolableObjectParentTransform = GameObject.Find (poolableObjectParent).transform;
                } catch (System.Exception ex) {
                    Debug.LogError (string.Format ("Unable to find parent: {0}. Exception: {1}", poolableObjectParent, ex));
                }

            } else {
                Tools.Logger.Log ("Poolable Object Parent not found, instantiating poolables globally");
                _isInstantiatedGlobally = true;
            }


            // Clear drops the queued references without destroying their objects.
            queueOfPoolables.Clear ();
            CreatePoolables (_poolSize);
        }

        public void Dispose()
        {
            // Null entries are skipped, which covers components that GetComponent did not find and,
            // through Unity's null check, objects Unity has already destroyed.
            foreach (var allocation in queueOfPoolables) {
                if (allocation as Object)
                    Destroy (allocation.GetTransform().gameObject);
            }

            queueOfPoolables.Clear ();
        }

        /// <summary>
        /// Builds one inactive instance outside the queue, which the caller then owns; the result
        /// is null when the prefab lacks a T component.
        /// </summary>
        public T CreateSinglePoolable<T> ()
        {

            GameObject poolable = Instantiate (poolableToCreate) as GameObject;

            if (!_isInstantiatedGlobally) {
                poolable.transform.SetParent (_poolableObjectParentTransform);
            }

            poolable.SetActive (false);

            return poolable.GetComponent<T> ();
        }

        protected override void CreatePoolables (int amountToCreate)
        {
            for (int i = 0; i < amountToCreate; i++) {
                GameObject poolable = Instantiate (poolableToCreate) as GameObject;

                if (!_isInstantiatedGlobally) {
                    poolable.transform.SetParent (_poolableObjectParentTransform);
                }

                poolable.SetActive (false);

                // A prefab without an IPoolable component enqueues null, which Dispose skips.
                queueOfPoolables.Enqueue (poolable.GetComponent<IPoolable> ());
            }
        }
        public override IPoolable GetPoolable ()
        {
            // An empty queue grows by one, so Dequeue does not fail; handed-out instances are not
            // tracked until they are returned.
            if (queueOfPoolables.Count == 0) {
                CreatePoolables(1);
            }

            return queueOfPoolables.Dequeue ();
        }

        public override void AddPoolable (IPoolable poolable)
        {
            // Unlike EnqueuePoolable, this calls InitializePooledObject(false) on the instance
            // before queuing it.
            poolable.InitializePooledObject (false);
            queueOfPoolables.Enqueue (poolable);
        }

        public int GetCountOfExisting ()
        {
            return queueOfPoolables.Count;
        }

        /// <summary>
        /// Gets the pooled object.
        /// </summary>
        public GameObject GetPrefab ()
        {
            return poolableToCreate;
        }

        /// <summary>
        /// Gets the parent object of the pooled object.
        /// </summary>
        public Transform GetParent ()
        {
            // Looks the parent up by name on every call instead of using the cached transform, and
            // throws when no object has that name.
            return GameObject.Find (poolableObjectParent).transform;
        }

        /// <summary>
        /// Adds the poolable back to the queue.
        /// </summary>
        /// <param name="poolable">Poolable.</param>
        public void EnqueuePoolable (IPoolable poolable)
        {
            queueOfPoolables.Enqueue (poolable);
        }
    }
}
