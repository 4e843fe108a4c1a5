/*
 * Collects objects and disposes each one that implements IDisposable when the context is disposed.
 * Other items are skipped, and the list itself is not cleared.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop
{
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<Object> _clean_up_list = new LinkedList<object>();
		public marshal_context()
		{
		}
		void clean_up()
		{
			IDisposable disposable;
			foreach(Object item in _clean_up_list)
			{
				disposable = item as IDisposable;
				if(disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
				clean_up();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
