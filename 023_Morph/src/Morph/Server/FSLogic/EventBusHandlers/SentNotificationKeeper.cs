/*
 * Tracks, for each space and task pair, a hash of the last error set it was asked about, in a
 * concurrent dictionary keyed by "space|taskId". ShouldNotify stores the new hash and returns true
 * when the pair is new or its errors hash differently. Forget drops the pair, so the next failure
 * for it notifies again.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.Operators;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    [Serializable]
    public class SentNotificationKeeper
    {
        internal ConcurrentDictionary<string, int> _memDict = new ConcurrentDictionary<string, int>();

        public string CalculateKey(string spaceName, Guid taskId) => $"{spaceName}|{taskId.ToString()}";

        /// <summary>
        /// Order-sensitive fold over the error Details hashes, where a null Details counts as 0.
        /// For detail hashes a then b the result is (a*397)^b, and an empty array gives 0.
        /// </summary>
        public int CalculateErrorHash(MorphError[] errors)
        {
            var hashCode = 0;

            for (var i = 0; i < errors.Length; i++)
            {
                var morphError = errors[i];
                var err = morphError.Details is null ? 0 : morphError.Details.GetHashCode();

                hashCode = (hashCode * 397) ^ err;
            }

            return hashCode;
        }



        public virtual void Forget(string spaceName, Guid taskId)
        {
            var it = this;

            var key = it.CalculateKey(spaceName, taskId);


            int existing;

            var result = _memDict.TryRemove(key, out existing);
        }


        public virtual bool ShouldNotify(string spaceName, Guid taskId, MorphError[] errors)
        {
            var it = this;

            var key = it.CalculateKey(spaceName, taskId);


            var hashCode = it.CalculateErrorHash(errors);



            // A missing key takes the add path and never runs the update factory, so the flag must
            // start true for a first failure to notify.
            var _shouldNotify = new FSharpRef<bool>(true);


            Func<string, int, int> updateFactory = (_arg1, existingValue) =>
            {


                // Repeats of the same error set leave the flag false, which suppresses the
                // notification.
                _shouldNotify.contents = existingValue != hashCode;


                return hashCode;
            };



            var result = _memDict.AddOrUpdate(key, hashCode, updateFactory);



            return _shouldNotify.contents;
        }




    }
}
