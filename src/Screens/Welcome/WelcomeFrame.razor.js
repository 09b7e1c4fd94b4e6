// Claims the welcome screen's shortcuts from the webview: Find always, New when the screen takes
// it (data-new). Keys pressed in the overlays are theirs.
const kept = new WeakMap();

export function keep(frame, overlays, keys) {
    const press = event => {
        if (overlays.contains(event.target)) {
            return;
        }
        const command = keys.isMac ? event.metaKey && !event.ctrlKey : event.ctrlKey && !event.metaKey;
        if (!command || event.shiftKey || event.altKey) {
            return;
        }
        const key = event.key.toLowerCase();
        if (key === keys.find || (key === keys.create && frame.dataset.new === "true")) {
            event.preventDefault();
        }
    };
    frame.addEventListener("keydown", press);
    kept.set(frame, press);
}

export function release(frame) {
    const press = kept.get(frame);
    if (press) {
        frame.removeEventListener("keydown", press);
        kept.delete(frame);
    }
}
