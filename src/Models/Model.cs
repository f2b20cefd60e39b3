/*
 * Base model that creates its header and subject objects in the constructor and drops both in
 * Dispose; WbModel builds on it.
 */
using System;

namespace JPK.Models
{
    public class Model : IDisposable
    {
        public Model()
        {
            Naglowek = new NaglowekModel();
            Podmiot = new PodmiotModel();
        }
        public NaglowekModel Naglowek { get; set; }
        public PodmiotModel Podmiot { get; set; }
        public string Error { get; set; }
        public bool LoadFinished { get; set; }

        /// <summary>
        /// Virtual so derived models can clear their own data too; it only nulls the references, so
        /// Naglowek and Podmiot read as null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            Naglowek = null;
            Podmiot = null;
        }
    }
}
