/*
 * Provides a COM-visible object that drives a recorder application through a pipe client. The
 * application path comes from setRecorderAppPath or is read lazily from the registry. open must
 * run first, because it creates the one shared pipe client; until then, or while the path is
 * blank, every other command returns -1. Each command converts its timeout from seconds to
 * milliseconds and returns 1 on success or the client's error code on failure.
 */
using System;
using System.Runtime.InteropServices;
using Cef.MyRecorder.Pipe.Client;
using Microsoft.Win32;

namespace Cef.MyRecorder.Pipe.ComHelper {
    [ProgId("Kantu")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("855FEA91-1E8D-8B91-9F9E-E64E3F1F9313")]
    [ComVisible(true)]
    public class MyRecorderComHelper {
        private string _appPath;
        private RecorderPipeClient _pipeClient;

        public string RecorderApplicationPath {
            get {
                // A blank cached path repeats the registry lookup on each read; if neither key
                // exists, the blank or null value is returned.
                if (String.IsNullOrWhiteSpace(_appPath)) {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Kantu");
                    if (rk == null) {
                        // on 64 bit, the registry key might be redirected to Wow6432Node
                        rk = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Kantu");
                    }
                    if (rk != null) {
                        // A missing value gives null, so the next read tries again; a value that
                        // is not a string makes this cast throw.
                        _appPath = (String)rk.GetValue("appPath");
                        rk.Dispose();
                    }
                }
                return _appPath;
            }
            private set {
                _appPath = value;
            }
        }

        [ComVisible(true)]
        public void setRecorderAppPath(String path) {
            // Setting a blank path makes the next read fall back to the registry.
            RecorderApplicationPath = path;
        }

        [ComVisible(true)]
        public int open(bool newInstance, int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath)) {
                return -1;
            }
            // The client is built once with the path current at that time; changing the path later
            // does not affect an existing client.
            if (_pipeClient == null) {
                _pipeClient = new RecorderPipeClient(RecorderApplicationPath);
            }
            // The default of 60 seconds becomes 60000 ms; timeouts above about 2147483 seconds
            // wrap around in C#'s default unchecked arithmetic.
            if (!_pipeClient.Open(newInstance, timeout * 1000)) {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }
        [ComVisible(true)]
        public int close(int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return -1;
            }
            // The client is kept after closing, so later commands still pass the null check.
            if (!_pipeClient.Close(null, timeout * 1000)) {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }
        [ComVisible(true)]
        public int setVariable(String key, String value, int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return -1;
            }
            if (!_pipeClient.SetVariable(key, value, null, timeout * 1000)) {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public int play(String script, int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return -1;
            }
            if (!_pipeClient.Play(script, null, timeout * 1000)) {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public int echo(String text, int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return -1;
            }
            if (!_pipeClient.Echo(text, null, timeout * 1000)) {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public int searchImage(String imageFilePath, float confidenceLevel, int timeout = 60) {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return -1;
            }
            int result = 0;
            // On failure this returns -1 rather than the client's error code, so the caller cannot
            // tell it apart from missing setup; on success it returns the client's result.
            if (!_pipeClient.SearchImage(imageFilePath, confidenceLevel, out result, null, timeout * 1000)) {
                return -1;
            }
            return result;
        }

        [ComVisible(true)]
        public String getLastError() {
            // This fixed message is also returned when the path is set but open has not run yet.
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null) {
                return "Application Path not defined";
            }
            return _pipeClient.GetLastError();
        }

    }
}
