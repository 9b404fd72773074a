// Stand-in for Unity's Addressables AsyncOperationHandle<T> and AsyncOperationStatus: a handle on a load that is done at once (assets) or when its scene operation is done (scenes); as an IEnumerator it keeps a coroutine waiting until done.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal sealed class Operation<TObject>
    {
        internal Func<bool> pending;
        internal Func<TObject> finish;
        internal TObject result;
        internal AsyncOperationStatus status;
        internal Exception exception;
        internal string debugName;

        internal void Update()
        {
            if (status != AsyncOperationStatus.None || (pending != null && pending()))
            {
                return;
            }
            try
            {
                result = finish();
                status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                exception = e;
                status = AsyncOperationStatus.Failed;
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly Operation<TObject> operation;

        internal AsyncOperationHandle(Operation<TObject> operation)
        {
            this.operation = operation;
            operation.Update();
        }

        /// <summary>
        /// This stays true after Release. In Unity a released handle stops being valid.
        /// </summary>
        public bool IsValid()
        {
            return operation != null;
        }

        public bool IsDone
        {
            get { return Status != AsyncOperationStatus.None; }
        }

        public AsyncOperationStatus Status
        {
            get
            {
                if (operation == null)
                {
                    return AsyncOperationStatus.None;
                }
                operation.Update();
                return operation.status;
            }
        }

        public TObject Result
        {
            get { return IsDone ? operation.result : default(TObject); }
        }

        public Exception OperationException
        {
            get { return operation?.exception; }
        }

        public string DebugName
        {
            get { return operation?.debugName; }
        }

        /// <summary>
        /// This stub does not wait, so a scene still loading gives default. Unity's
        /// WaitForCompletion blocks until the operation is done.
        /// </summary>
        public TObject WaitForCompletion()
        {
            return Result;
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
