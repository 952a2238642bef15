/*
 * Holds up to size emitter snapshots in a preallocated array and hands them back last in, first
 * out.
 */
using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine
{
  public class SnapshotFastQueue {
    private Emitter.Snapshot[] _snapArray;
    private int _position;
    private int _size;

    public SnapshotFastQueue(int size) {
      // Slot 0 stays unused; items fill 1..size, so _position is both count and top index.
      _snapArray = new Emitter.Snapshot[size + 1];
      _size = size;
      _position = 0;
    }


    public void Enqueue(Emitter.Snapshot snapshot) {
      if (_position < _size) {
        // When full, the snapshot is dropped silently.
        _snapArray[++_position] = snapshot;
      }
    }

    public Emitter.Snapshot Dequeue() {
      Emitter.Snapshot returnSnapshot = null;
      // Empty returns null.
      if (_position > 0) {
        returnSnapshot = _snapArray[_position];
        _position--;
      }
      return returnSnapshot;
    }

    public int Count() {
      return _position;
    }
  }
}
