// Lays the documentation reading where the native shell reads and prints it: a JSON script element
// of the page, and a "jalronor-documentation" event that tells the shell it changed.
const id = 'jalronor-documentation';

export function expose(json) {
    let gadget = document.getElementById(id);
    if (!gadget) {
        gadget = document.createElement('script');
        gadget.id = id;
        gadget.type = 'application/json';
        document.head.appendChild(gadget);
    }
    gadget.textContent = json;
    window.dispatchEvent(new CustomEvent(id, { detail: json }));
}

export function withdraw() {
    document.getElementById(id)?.remove();
    window.dispatchEvent(new CustomEvent(id, { detail: null }));
}
