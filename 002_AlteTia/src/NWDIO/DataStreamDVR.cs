using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace NWDIO {
	/// <summary>
	/// Records the frames of named streams and plays them back in order. The streams are saved to a zip with one
	/// entry a frame, "stream/000001", and loaded back from it.
	/// </summary>
	public class DataStreamDVR {
		public enum OperatingModes {
			// Frames come from the devices and nothing is kept.
			Live,
			Record,
			Playback
		}

		private readonly Dictionary<string, List<byte[]>> _streams;
		private readonly Dictionary<string, int> _positions = new Dictionary<string, int>();

		public DataStreamDVR(List<string> streamNames) {
			_streams = streamNames.ToDictionary(name => name, name => new List<byte[]>());
		}

		public OperatingModes OperatingMode { get; set; }

		public void AddFrame(string stream, byte[] frame) {
			lock (_streams) {
				_streams[stream].Add(frame);
			}
		}

		/// <summary>The stream's next frame, or null when it has no more.</summary>
		public byte[] NextFrame(string stream) {
			lock (_streams) {
				_positions.TryGetValue(stream, out var position);
				if (position >= _streams[stream].Count) {
					return null;
				}
				_positions[stream] = position + 1;
				return _streams[stream][position];
			}
		}

		public void Save(string zipFile) {
			lock (_streams) {
				using (var archive = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create)) {
					foreach (var stream in _streams) {
						for (var i = 0; i < stream.Value.Count; i++) {
							using (var entry = archive.CreateEntry($"{stream.Key}/{i + 1:D6}").Open()) {
								entry.Write(stream.Value[i], 0, stream.Value[i].Length);
							}
						}
					}
				}
			}
		}

		public void Load(string zipFile) {
			lock (_streams) {
				using (var archive = new ZipArchive(File.OpenRead(zipFile), ZipArchiveMode.Read)) {
					foreach (var list in _streams.Values) {
						list.Clear();
					}
					_positions.Clear();
					foreach (var entry in archive.Entries.OrderBy(entry => entry.FullName)) {
						var stream = entry.FullName.Split('/')[0];
						if (_streams.ContainsKey(stream)) {
							using (var data = entry.Open())
							using (var frame = new MemoryStream()) {
								data.CopyTo(frame);
								_streams[stream].Add(frame.ToArray());
							}
						}
					}
				}
			}
		}
	}
}
