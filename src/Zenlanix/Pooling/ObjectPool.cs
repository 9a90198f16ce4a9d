/*
 * Abstract ScriptableObject base for pools of IPoolable objects built from a prefab. Subclasses
 * supply creation, single retrieval and return, while the shared bulk getters top up the queue
 * through CreatePoolables when it is short and then dequeue the requested number. Because of that,
 * CreatePoolables must enqueue what it builds, or Dequeue throws once the queue runs dry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenlanix.Pooling
{
	/// <summary>
	/// Abstract class for creating typed object pools
	/// </summary>
	public abstract class ObjectPool : ScriptableObject
	{
		[Space(15)]
		[Tooltip("Poolable object to be instantiated, stored, and recycled")]
		[SerializeField] protected GameObject poolableToCreate;

		[Tooltip("The name of the gameobeobject for the poolable objects to be parented under. If left empty, instiates poolables globally")]
		[SerializeField] protected string poolableObjectParent;

		[Space(15)]
		[Tooltip("Queue of objects to be used and recycled")]
		protected Queue<IPoolable> queueOfPoolables = new Queue<IPoolable>();
		
        /// <summary>
        /// Starts at 2; SetPoolSize replaces it without touching the queue.
        /// </summary>
        protected int _poolSize = 2;

        public abstract void InitializePool();

		protected abstract void CreatePoolables(int amountToCreate);

		public abstract IPoolable GetPoolable();

        /// <summary>
        /// Creates only the shortfall: with 3 queued and 5 needed it creates 2, then dequeues all
        /// 5. Zero or a negative count returns an empty list.
        /// </summary>
        public List<IPoolable> GetPoolables(int amountNeeded)
        {
            if(queueOfPoolables.Count < amountNeeded)
            {
                CreatePoolables(amountNeeded - queueOfPoolables.Count);
            }

            List<IPoolable> poolableList = new List<IPoolable>();

            for(int i = 0; i < amountNeeded; i++)
            {
                poolableList.Add(queueOfPoolables.Dequeue());
            }

            return poolableList;
        }

        /// <summary>
        /// Same top-up as GetPoolables, but returns each dequeued object's Transform instead of the
        /// object.
        /// </summary>
        public List<Transform> GetTransformOfPoolables(int amountNeeded)
        {
            if (queueOfPoolables.Count < amountNeeded)
            {
                CreatePoolables(amountNeeded - queueOfPoolables.Count);
            }

            List<Transform> transformList = new List<Transform>();

            for (int i = 0; i < amountNeeded; i++)
            {
                transformList.Add(queueOfPoolables.Dequeue().GetTransform());
            }

            return transformList;
        }

		public abstract void AddPoolable(IPoolable poolable);

        public void SetPoolSize(int newSize) { _poolSize = newSize; }
    }
}
