// Hands the keys pressed with Cmd or Ctrl to the page's quit shortcut, which decides whether they
// quit; answers the id that stops the listening.
const listeners = new Map();
let next = 0;

export function listen(dotnet) {
    const id = ++next;
    const press = event => {
        if (!event.ctrlKey && !event.metaKey) {
            return;
        }
        dotnet.invokeMethodAsync("Press", {
            type: event.type, key: event.key, code: event.code, location: event.location, repeat: event.repeat,
            ctrlKey: event.ctrlKey, shiftKey: event.shiftKey, altKey: event.altKey, metaKey: event.metaKey,
        }).catch(() => { });
    };
    window.addEventListener("keydown", press);
    listeners.set(id, press);
    return id;
}

export function stop(id) {
    const press = listeners.get(id);
    if (press) {
        window.removeEventListener("keydown", press);
        listeners.delete(id);
    }
}
