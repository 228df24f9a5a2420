/*
 * Counts routines that are still running. Each TryLockBlock raises the count and returns a handle.
 * The handle's WrapCoroutine lowers the count when the wrapped routine finishes or the wrapper is
 * disposed, so IsUsed reads false once every wrapped routine has ended.
 */
using System.Collections;

namespace Piyo
{
	/// <summary>
	/// 並行して走らせたコルーチンが全て終わるのを待つためのブロック
	/// </summary>
	public class CoroutineBlock
	{
		private int lockCount;

		/// <summary>
		/// まだ終わっていないコルーチンがあるか
		/// </summary>
		public bool IsUsed { get { return lockCount > 0; } }

		public bool TryLockBlock(out BlockHandle handle) {
			lockCount++;
			handle = new BlockHandle(this);
			// Always succeeds; the count has no upper limit.
			return true;
		}

		internal void Unlock() {
			lockCount--;
		}
	}

	public class BlockHandle
	{
		private CoroutineBlock block;

		internal BlockHandle(CoroutineBlock block) {
			this.block = block;
		}

		/// <summary>
		/// コルーチンが終わったらブロックを解放する
		/// </summary>
		public IEnumerator WrapCoroutine(IEnumerator routine) {
			try {
				yield return routine;
			} finally {
				block.Unlock();
			}
		}
	}
}
